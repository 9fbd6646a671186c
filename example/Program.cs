// Does the desktop program's part, since COM does not exist here: creates
// CentralniInformacijskiSustavCOM, sets each string property from the environment variable of the
// same name where one is set, calls the public method named by the first argument late-bound, as a
// COM caller does, and prints what it returns (a string[] one item a line).
//   dotnet run --project example -- GetOrderCountCOM 20261201 20261231
using System;
using System.Globalization;
using System.Linq;
using CalroTec.COM;

var com = new CentralniInformacijskiSustavCOM();
foreach (var property in com.GetType().GetProperties().Where(p => p.PropertyType == typeof(string)))
{
    string value = Environment.GetEnvironmentVariable(property.Name);
    if (value != null)
    {
        property.SetValue(com, value);
    }
}

// The remaining arguments are converted to the parameter types; optional ones left out take their
// defaults.
var method = com.GetType().GetMethod(args[0]);
object[] values = method.GetParameters()
    .Select((p, i) => i + 1 < args.Length ? Convert.ChangeType(args[i + 1], p.ParameterType, CultureInfo.InvariantCulture) : Type.Missing)
    .ToArray();
object result = method.Invoke(com, values);

if (result is string[] lines)
{
    foreach (string line in lines)
    {
        Console.WriteLine(line);
    }
}
else
{
    Console.WriteLine(result);
}
