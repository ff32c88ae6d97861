/*
 * Reads a space-separated configuration file, writes generated C# source files from it, and can
 * compile them into a DLL. ReadConfiguration must run first, because Each, Write and Build all
 * depend on the Name and Lines it sets. Procedure lines become stored-procedure wrappers and Table
 * lines become classes with properties. Each generator writes Name.Step.cs, and Build compiles
 * every Name.*.cs file in the current directory into Name.dll.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using Microsoft.CSharp;

namespace STGenerator
{
    public static class Configuration
    {
        public static bool IsDaab, IsTable, IsBuild;
        public static string Name;
        static string[][] Lines;

        public static void ReadConfiguration(string filename)
        {
            Name = Path.GetFileNameWithoutExtension(filename);
            Lines = File.ReadAllLines(filename).Select(l => l.Split(' ')).ToArray();
            // Only the first line that starts with Generate counts; without one, IsDaab, IsTable
            // and IsBuild are all false.
            string[] steps = Lines.FirstOrDefault(w => w[0] == "Generate") ?? new string[0];
            IsDaab = steps.Contains("Daab");
            IsTable = steps.Contains("Table");
            IsBuild = steps.Contains("Build");
        }

        // Code made from each line of the kind given, from its name and its Name:type[:length] words.
        internal static string Each(string kind, Func<string, string[][], string> code)
        {
            // For example, "Procedure GetUser Id:int" gives name GetUser and parameters
            // [["Id","int"]].
            return string.Concat(from w in Lines where w[0] == kind
                                 select code(w[1], w.Skip(2).Select(p => p.Split(':')).ToArray()));
        }

        internal static void Write(string step, string usings, string code)
        {
            // Doubled braces in the interpolated string output literal braces around the namespace
            // body.
            File.WriteAllText(Name + "." + step + ".cs", $"{usings}\nnamespace {Name}\n{{{code}\n}}\n");
        }
    }

    public class DAABDALCodeGenerator
    {
        public void BatchGenerate()
        {
            Configuration.Write("Daab", "using System.Data;\nusing System.Data.SqlClient;", $@"
    public class DataAccess
    {{{Configuration.Each("Procedure", (name, parameters) => $@"
        public static SqlDataReader {name}(SqlConnection connection{string.Concat(parameters.Select(p => $", {p[1]} {p[0]}"))})
        {{
            SqlCommand command = new SqlCommand(""{name}"", connection);
            command.CommandType = CommandType.StoredProcedure;{string.Concat(parameters.Select(p => $@"
            command.Parameters.AddWithValue(""@{p[0]}"", {p[0]});"))}
            return command.ExecuteReader();
        }}")}
    }}");
        }
    }

    public class TableEntityGenerator
    {
        public enum EntityVersion { Checked }

        public TableEntityGenerator(EntityVersion version)
        {
        }

        public void BatchGenerate()
        {
            Configuration.Write("Table", "using System;", Configuration.Each("Table", (name, columns) => $@"
    public class {name}
    {{{string.Concat(columns.Select(c => $@"
        private {c[1]} _{c[0]};
        public {c[1]} {c[0]} {{ get {{ return _{c[0]}; }} set {{ {(c.Length > 2 ? $@"if (value != null && value.Length > {c[2]}) throw new ArgumentException(""{c[0]}""); " : "")}_{c[0]} = value; }} }}"))}
    }}"));
        }
    }

    public class BuildDLL
    {
        public void Build()
        {
            CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromFile(
                new CompilerParameters(new[] { "System.dll", "System.Data.dll" }, Configuration.Name + ".dll"),
                Directory.GetFiles(".", Configuration.Name + ".*.cs"));
            // Warnings alone do not stop the build; on failure, only the first real error's text
            // is reported.
            if (results.Errors.HasErrors)
                throw new Exception(results.Errors.Cast<CompilerError>().First(e => !e.IsWarning).ToString());
        }
    }
}
