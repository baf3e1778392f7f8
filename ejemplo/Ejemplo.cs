// Does a COM client's part: creates KNmDbcon and uses it through IKNmDbcon and IAppServer.
// Usage: Ejemplo.exe HOST PORT USER PASSWORD
using KNmDbconBD;
using Midas;
using System;

class Ejemplo
{
    static void Main(string[] args)
    {
        // One KNmDbcon object is used through both interfaces, so the connection and login made
        // through db also serve the AS_ calls made through app.
        var knm = new KNmDbcon();
        IKNmDbcon db = knm;
        IAppServer app = knm;
        // This call has to come before any other: the tests expect a COMException from calls made
        // before it.
        db.Set_Appserver(args[0], args[1]);

        object dataOut;
        string error;
        // A result other than 0 means the login failed and error holds the reason, so the program
        // stops here.
        int result = db.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
        if (result != 0)
        {
            Console.WriteLine("ProgramLogin: " + result + " " + error);
            return;
        }
        Console.WriteLine("ProgramLogin: " + result + " " + Text(dataOut));
        Console.WriteLine("BuscarFechaServidor: " + db.BuscarFechaServidor());
        result = db.Generic(new object[] { "CONSULTA", 1 }, out dataOut);
        Console.WriteLine("Generic: " + result + " " + Text(dataOut));
        db.ActualizarSalidas("PRG01");
        Console.WriteLine("ActualizarSalidas: PRG01");
        db.BuscarPathProgramaArreglo(new object[] { "PRG01", "PRG02" }, "", "A", "U1", out dataOut);
        Console.WriteLine("BuscarPathProgramaArreglo: " + Text(dataOut));
        Console.WriteLine("GenerarRMT: " + db.GenerarRMT(new object[] { "RMT", 2026 }));
        db.AsignaEmpresa(new object[] { "EMP01" });
        Console.WriteLine("AsignaEmpresa: EMP01");
        result = db.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error);
        Console.WriteLine("EjecutarSQL: " + result + " " + Text(dataOut) + " " + error);

        // The tests show that a DBNull params value travels as a one-element array holding "", so
        // recs comes back as 1.
        object owner = "dueño", parms = DBNull.Value;
        int recs;
        object records = app.AS_GetRecords("Clientes", -1, out recs, 0, null, ref parms, ref owner);
        Console.WriteLine("AS_GetRecords: '" + records + "' " + recs);
        Console.WriteLine("AS_GetParams: " + app.AS_GetParams("Clientes", ref owner));
        Console.WriteLine("AS_RowRequest: " + app.AS_RowRequest("Clientes", "fila", 1, ref owner));
        Console.WriteLine("AS_DataRequest: " + app.AS_DataRequest("Facturas", new object[] { "a", "b" }));
        int errors;
        // The tests expect a null answer from the server to come back here as DBNull.Value, which
        // is why the next line checks for it.
        object applied = app.AS_ApplyUpdates("Clientes", new byte[] { 1, 2, 3 }, 0, out errors, ref owner);
        Console.WriteLine("AS_ApplyUpdates: " + (applied is DBNull ? "DBNull" : applied) + " " + errors);
        parms = "x";
        app.AS_Execute("Pedidos", "UPDATE", ref parms, ref owner);
        Console.WriteLine("AS_Execute: " + parms);
        Console.WriteLine("AS_GetProviderNames: " + app.AS_GetProviderNames());
        // After Dispose the channel is closed, so any further call on db or app throws a
        // COMException.
        knm.Dispose();
        Console.WriteLine("Dispose");
    }

    static string Text(object value)
    {
        // An object array prints as its items in braces, so { "a", 1 } gives "{a,1}". Any other
        // value goes through string concatenation, so null gives "".
        return value is object[] ? "{" + string.Join(",", (object[])value) + "}" : "" + value;
    }
}
