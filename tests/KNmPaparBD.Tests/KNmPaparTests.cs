using System;
using System.Runtime.InteropServices;
using KNmPaparBD;
using Xunit;

namespace KNmPaparBD.Tests
{
    public class KNmPaparTests
    {
        [Fact]
        public void DataRequestWithScalarDataReportsTheCastAsCOMException()
        {
            COMException ex = Assert.Throws<COMException>(() => new KNmPapar().AS_DataRequest("p", 5));
            Assert.StartsWith("System.InvalidCastException", ex.Message);
        }
    }
}
