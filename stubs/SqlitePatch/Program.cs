// Build step: copies System.Data.SQLite.EF6 (args[0]) to args[2], fitted to System.Data.SQLite 2.0.4 (args[1]):
// its reference, ParseConnectionString's new strict argument (false), and changes() for last_rows_affected().
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;

var sqlite = ModuleDefinition.ReadModule(args[1]);
var module = ModuleDefinition.ReadModule(args[0]);
module.AssemblyReferences.Single(r => r.Name == "System.Data.SQLite").Version = sqlite.Assembly.Name.Version;
// After rewriting, the bytes no longer match the strong-name signature, so the module is marked as
// unsigned.
module.Attributes &= ~ModuleAttributes.StrongNameSigned;
var parse = module.ImportReference(sqlite.GetType("System.Data.SQLite.SQLiteConnection").Methods
    .Single(m => m.Name == "ParseConnectionString" && m.Parameters.Count == 4));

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
