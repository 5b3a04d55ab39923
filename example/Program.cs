// Does the calling program's part: creates KSoIdcon, connects, logs in, runs one statement and
// prints what comes back. Arguments: host port user password sql.
using System;
using System.Runtime.InteropServices;
using KSoIdconBD;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var client = new KSoIdcon();
            client.Set_Appserver(args[0], args[1]);
            object dataOut;
            string error;
            try
            {
                int result = client.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
                Console.WriteLine("ProgramLogin: " + result + " " + error);
                result = client.EjecutarSQL(new object[] { args[4] }, out dataOut, out error);
                Console.WriteLine("EjecutarSQL: " + result + " " + error);
                foreach (object row in (object[])dataOut ?? new object[0])
                {
                    Console.WriteLine(row);
                }
            }
            catch (COMException e)
            {
                Console.WriteLine(e.Message);
            }
            client.Dispose();
        }
    }
}
