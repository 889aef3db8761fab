// Stand-in for the application server (see Servidor.cs): the service instance of one session,
// each operation computed from its input over the server's SQLite database.
using System;
using System.Collections.Generic;
using System.Linq;
using KNmPaparBD.ServiceReference;
using Microsoft.Data.Sqlite;

namespace AppServer
{
    public class Sesion : IKNmPaparWCF
    {
        private Servidor servidor;
        private string empresa;
        public string Usuario;

        public Sesion(Servidor servidor)
        {
            this.servidor = servidor;
        }

        public string Nombre()
        {
            return (Usuario ?? "-") + (empresa == null ? "" : "@" + empresa);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            List<Object> errores = new List<Object>();
            foreach (Object[] fila in (Object[])Delta)
            {
                try
                {
                    string valores = string.Join(", ", fila.Select((v, i) => "@p" + (i + 1)));
                    Comando("insert into " + Identificador(ProviderName) + " values (" + valores + ")", fila).ExecuteNonQuery();
                }
                catch (SqliteException ex)
                {
                    errores.Add(ex.Message);
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : errores.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Object[] filas = Filas(Comando(CommandText != "" ? CommandText : "select * from " + Identificador(ProviderName), null));
            if (Count >= 0) filas = filas.Take(Count).ToArray();
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Object[] filas = Filas(Comando("select name from sqlite_master where type = 'table' order by name", null));
            return string.Join(",", filas.Select(f => ((Object[])f)[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            using (SqliteDataReader lector = Comando("select * from " + Identificador(ProviderName) + " limit 0", null).ExecuteReader())
            {
                return Enumerable.Range(0, lector.FieldCount).Select(i => (Object)lector.GetName(i)).ToArray();
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            object sinUso = null;
            string clave = (string)((Object[])AS_GetParams(ProviderName, ref sinUso))[0];
            return Filas(Comando("select * from " + Identificador(ProviderName) + " where " + Identificador(clave) + " = @p1", new Object[] { ((Object[])Row)[0] }));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Comando(CommandText, Params as Object[]).ExecuteNonQuery();
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string clave;
            if (pDataIN.Length >= 2 && servidor.Usuarios.TryGetValue(Convert.ToString(pDataIN[0]), out clave) && clave == Convert.ToString(pDataIN[1]))
            {
                Usuario = Convert.ToString(pDataIN[0]);
                pDataOUT = new Object[] { Usuario };
                pStError = "";
                return 0;
            }
            pDataOUT = new Object[0];
            pStError = "Usuario o clave no válidos";
            return 1;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(codigo => (Object)(codigo + " " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            try
            {
                pDataOUT = Filas(Comando(Convert.ToString(pDataIN[0]), null));
                pStError = "";
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = new Object[0];
                pStError = ex.Message;
                return 1;
            }
        }

        // A table or column name from a caller, quoted as an identifier.
        private static string Identificador(string nombre)
        {
            return "\"" + nombre.Replace("\"", "\"\"") + "\"";
        }

        // The values are bound in order as @p1, @p2, ...
        private SqliteCommand Comando(string sql, Object[] valores)
        {
            SqliteCommand comando = servidor.Db.CreateCommand();
            comando.CommandText = sql;
            for (int i = 0; valores != null && i < valores.Length; i++)
                comando.Parameters.AddWithValue("@p" + (i + 1), valores[i] ?? DBNull.Value);
            return comando;
        }

        // Each row an object[] of its column values; NULL becomes null, since DBNull can't be sent.
        private static Object[] Filas(SqliteCommand comando)
        {
            List<Object> filas = new List<Object>();
            using (SqliteDataReader lector = comando.ExecuteReader())
            {
                while (lector.Read())
                    filas.Add(Enumerable.Range(0, lector.FieldCount).Select(i => lector.IsDBNull(i) ? null : lector.GetValue(i)).ToArray());
            }
            return filas.ToArray();
        }
    }
}
