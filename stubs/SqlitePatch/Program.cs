// Build step, not a stand-in: writes a copy of System.Data.SQLite.EF6 1.0.115.5 that runs on
// System.Data.SQLite 2.0.4. It points the reference at 2.0.4, calls the four-argument
// ParseConnectionString (strict = false) and replaces last_rows_affected() with SQLite's changes().
// Usage: SqlitePatch <System.Data.SQLite.EF6.dll> <System.Data.SQLite.dll> <output.dll>
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;

var sqlite = ModuleDefinition.ReadModule(args[1]);
var module = ModuleDefinition.ReadModule(args[0]);
module.AssemblyReferences.Single(r => r.Name == "System.Data.SQLite").Version = sqlite.Assembly.Name.Version;
module.Attributes &= ~ModuleAttributes.StrongNameSigned;
var parse = module.ImportReference(sqlite.GetType("System.Data.SQLite.SQLiteConnection").Methods
    .Single(m => m.Name == "ParseConnectionString" && m.Parameters.Count == 4 && m.Parameters[0].ParameterType.Name == "String"));

foreach (var method in module.GetTypes().SelectMany(t => t.Methods).Where(m => m.HasBody))
{
    var il = method.Body.GetILProcessor();
    foreach (var instruction in method.Body.Instructions.ToList())
    {
        if (instruction.Operand is MethodReference called && called.Name == "ParseConnectionString" && called.Parameters.Count == 3)
        {
            il.InsertBefore(instruction, il.Create(OpCodes.Ldc_I4_0));
            instruction.Operand = parse;
        }
        else if (instruction.Operand is string text && text.Contains("last_rows_affected()"))
        {
            instruction.Operand = text.Replace("last_rows_affected()", "changes()");
        }
    }
}
module.Write(args[2]);
