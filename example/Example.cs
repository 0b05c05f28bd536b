// Plays the COM client's part, as there is no COM here: connects to the application server,
// logs in and runs each job of KRlPurem once, printing a line for each result.
// Usage: Example.exe HOST PORT USER PASSWORD
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using KRlPuremBD;

namespace Example
{
    static class Example
    {
        /// <summary>
        /// Renders a returned value as text: byte arrays as UTF-8, object arrays recursively inside
        /// braces, anything else through Convert.ToString. For example, {"EMP01", 2026} prints as
        /// "{EMP01, 2026}".
        /// </summary>
        static string Text(object value)
        {
            if (value is byte[])
                return Encoding.UTF8.GetString((byte[])value);
            if (value is object[])
                return "{" + String.Join(", ", ((object[])value).Select(Text)) + "}";
            return Convert.ToString(value);
        }

        /// <summary>
        /// Expects host, port, user and password in args[0] to args[3]. Returns 1 when login fails
        /// and 0 once every call has run.
        /// </summary>
        static int Main(string[] args)
        {
            var client = new KRlPurem();
            // The one KRlPurem object is used through two views, and both share its connection and
            // login.
            IKRlPurem com = client;
            Midas.IAppServer midas = client;
            const string provider = "dspEmpresas";
            // owner goes by ref through every Midas call, so each call sees what the last one left
            // in it. AS_ApplyUpdates and AS_Execute write text into it, and that text is what gets
            // printed after them.
            object dataOut, owner = null;
            string error;
            int count;

            // This must come first: a call made before Set_Appserver throws a COMException.
            com.Set_Appserver(args[0], args[1]);
            int login = com.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
            Console.WriteLine("ProgramLogin: " + login + " " + Text(dataOut) + " " + error);
            // Both the result and the error are checked, because after a dropped connection
            // ProgramLogin answers 0 with a non-empty text.
            if (login != 0 || !String.IsNullOrEmpty(error))
            {
                client.Dispose();
                return 1;
            }

            Console.WriteLine("AS_GetProviderNames: " + Text(midas.AS_GetProviderNames()));
            Console.WriteLine("AS_GetParams: " + Text(midas.AS_GetParams(provider, ref owner)));
            object parameters = new object[] { "EMP01", 2026 };
            // Count -1 asks for every record. The server reports one record per parameter, so
            // RecsOut is 2 here, and parameters comes back as an empty string.
            object records = midas.AS_GetRecords(provider, -1, out count, 0,
                "SELECT NOMBRE FROM EMPRESAS WHERE CODIGO = :CODIGO AND ANO = :ANO", ref parameters, ref owner);
            Console.WriteLine("AS_GetRecords: " + Text(records) + " RecsOut " + count + " Params '" + parameters + "'");
            Console.WriteLine("AS_DataRequest: " + Text(midas.AS_DataRequest(provider, new object[] { "next", 10 })));
            Console.WriteLine("AS_RowRequest: " + Text(midas.AS_RowRequest(provider, "EMP01", 1, ref owner)));
            // The server returns null for this call, and it reaches the caller as DBNull.Value,
            // which is why the next line checks for it.
            object applied = midas.AS_ApplyUpdates(provider, Encoding.UTF8.GetBytes("EMP01=Nueva"), 0, out count, ref owner);
            Console.WriteLine("AS_ApplyUpdates: " + (applied is DBNull ? "DBNull" : Text(applied)) + " errors " + count + " " + Text(owner));
            object executeParams = "EMP01";
            midas.AS_Execute(provider, "DELETE FROM EMPRESAS WHERE CODIGO = :CODIGO", ref executeParams, ref owner);
            Console.WriteLine("AS_Execute: " + Text(owner));

            // The server echoes the array back and returns its length, 2.
            int result = com.Generic(new object[] { "CONSULTA", 7 }, out dataOut);
            Console.WriteLine("Generic: " + result + " " + Text(dataOut));
            Console.WriteLine("BuscarFechaServidor: " + com.BuscarFechaServidor());
            com.ActualizarSalidas("NOMINA");
            Console.WriteLine("ActualizarSalidas: done");
            // Each program name becomes "programs/A/NAME.exe /modo=1".
            com.BuscarPathProgramaArreglo(new object[] { "NOMINA", "CONTABLE" }, "/modo=1", "A", args[2], out dataOut);
            Console.WriteLine("BuscarPathProgramaArreglo: " + Text(dataOut));
            Console.WriteLine("GenerarRMT: " + com.GenerarRMT(new object[] { "EMP01", "2026-12" }));
            com.AsignaEmpresa(new object[] { "EMP01" });
            Console.WriteLine("AsignaEmpresa: done");
            result = com.EjecutarSQL(new object[] { "SELECT NOMBRE FROM EMPRESAS WHERE CODIGO = :CODIGO", "EMP01" }, out dataOut, out error);
            Console.WriteLine("EjecutarSQL: " + result + " " + Text(dataOut) + " " + error);
            try
            {
                // The server faults on an unknown provider, and the client raises the fault's text
                // as a COMException.
                midas.AS_GetParams("dspNoExiste", ref owner);
            }
            catch (COMException e)
            {
                Console.WriteLine("Unknown provider: COMException " + e.Message);
            }

            // Closes the channel, so any call made after this one throws a COMException.
            client.Dispose();
            Console.WriteLine("Dispose: done");
            return 0;
        }
    }
}
