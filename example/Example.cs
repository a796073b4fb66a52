// Does a COM client's part: creates the bridge, logs in and makes its calls, printing each result.
// Arguments: host port user password company
using System;
using System.Text;

namespace ComBridge.Example
{
    public static class Example
    {
        public static void Main(string[] args)
        {
            // Set_Appserver has to come before any call; without it the bridge raises
            // COMException.
            var bridge = new AppServerBridge();
            bridge.Set_Appserver(args[0], args[1]);

            object loginOut;
            string error;
            // Only a return of 1 is treated as refused. error then holds the server's text and
            // loginOut is not read.
            if (bridge.ProgramLogin(new object[] { args[2], args[3] }, out loginOut, out error) == 1)
            {
                Console.WriteLine("Login refused: " + error);
                return;
            }
            Console.WriteLine("Logged in as " + ((object[])loginOut)[0]);

            bridge.AsignaEmpresa(new object[] { args[4] });
            Console.WriteLine("Server date: " + bridge.BuscarFechaServidor());

            int errorCount;
            object ownerData = "";
            object result = bridge.AS_ApplyUpdates("customers", Encoding.UTF8.GetBytes("packet of " + args[2]), -1, out errorCount, ref ownerData);
            // The bridge can hand back DBNull rather than null, so the result is checked for it
            // before printing.
            Console.WriteLine("AS_ApplyUpdates: " + errorCount + " errors, result " + (result is DBNull ? "DBNull" : result));

            int recsOut;
            object sqlParams = args[4];
            // This reads back the provider stored just above. A provider the server does not hold
            // raises COMException.
            object packet = bridge.AS_GetRecords("customers", -1, out recsOut, 0, "select", ref sqlParams, ref ownerData);
            Console.WriteLine("AS_GetRecords: " + Encoding.UTF8.GetString((byte[])packet) + ", owner data " + ownerData);
            Console.WriteLine("AS_GetProviderNames: " + bridge.AS_GetProviderNames());

            object genericOut;
            int code = bridge.Generic(new object[] { args[2], args[4] }, out genericOut);
            Console.WriteLine("Generic: " + code + " " + string.Join(",", (object[])genericOut));

            object paths;
            bridge.BuscarPathProgramaArreglo(new object[] { "NOMINA", "CONTAB" }, "p=1", "A", args[2], out paths);
            Console.WriteLine("Program paths: " + string.Join(" ", (object[])paths));

            object sqlOut;
            code = bridge.EjecutarSQL(new object[] { "select * from empresas" }, out sqlOut, out error);
            Console.WriteLine("EjecutarSQL: " + code + " " + ((object[])sqlOut)[0] + error);

            bridge.Dispose();
        }
    }
}
