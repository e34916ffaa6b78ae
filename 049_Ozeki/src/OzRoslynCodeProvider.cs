using System;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.VisualBasic;

namespace Ozeki
{
    /// <summary>
    /// Compiles C# or Visual Basic sources with Roslyn where the code asks a CodeDom provider to,
    /// since the CodeDom providers of .NET cannot compile. Takes the same CompilerParameters and
    /// gives the same CompilerResults: the loaded assembly, or the errors and warnings with their
    /// source ("SourceN", N = the source's place) and line.
    /// References: the runtime's and the program's assemblies always (the "Ozeki.Base",
    /// "Ozeki.Common" ... that the code names are all in the program's own assembly), and each
    /// named one that is a file or a library of the runtime (e.g. "System.Xml.dll").
    /// </summary>
    public class OzRoslynCodeProvider
    {
        private static readonly ConcurrentDictionary<string, MetadataReference> _references = new ConcurrentDictionary<string, MetadataReference>(StringComparer.OrdinalIgnoreCase);

        private readonly bool _visualBasic;

        private OzRoslynCodeProvider(bool visualBasic)
        {
            _visualBasic = visualBasic;
        }

        /// <summary>
        /// "VisualBasic" (or "VB") gives the Visual Basic compiler, any other name the C# one.
        /// </summary>
        public static OzRoslynCodeProvider CreateProvider(string language)
        {
            bool vb = string.Equals(language, "VisualBasic", StringComparison.OrdinalIgnoreCase) ||
                      string.Equals(language, "VB", StringComparison.OrdinalIgnoreCase);
            return new OzRoslynCodeProvider(vb);
        }

        public CompilerResults CompileAssemblyFromSource(CompilerParameters options, params string[] sources)
        {
            string name = "SolvaVex_" + Guid.NewGuid().ToString("N");
            var optimization = (options.CompilerOptions ?? "").Contains("/optimize") ? OptimizationLevel.Release : OptimizationLevel.Debug;
            var kind = options.GenerateExecutable ? OutputKind.ConsoleApplication : OutputKind.DynamicallyLinkedLibrary;
            var references = getReferences(options.ReferencedAssemblies.Cast<string>());
            var warnings = options.TreatWarningsAsErrors ? ReportDiagnostic.Error : ReportDiagnostic.Default;
            // The assembly-version notes that the SDK's compiler also leaves out.
            var quiet = new Dictionary<string, ReportDiagnostic> { { "CS1701", ReportDiagnostic.Suppress }, { "CS1702", ReportDiagnostic.Suppress } };

            Compilation compilation;
            if (_visualBasic)
            {
                var trees = sources.Select((s, i) => VisualBasicSyntaxTree.ParseText(s, path: "Source" + (i + 1) + ".vb"));
                compilation = VisualBasicCompilation.Create(name, trees, references,
                    new VisualBasicCompilationOptions(kind, optimizationLevel: optimization, generalDiagnosticOption: warnings));
            }
            else
            {
                var trees = sources.Select((s, i) => CSharpSyntaxTree.ParseText(s, path: "Source" + (i + 1) + ".cs"));
                compilation = CSharpCompilation.Create(name, trees, references,
                    new CSharpCompilationOptions(kind, optimizationLevel: optimization, allowUnsafe: true, generalDiagnosticOption: warnings, specificDiagnosticOptions: quiet));
            }

            var results = new CompilerResults(new TempFileCollection());
            using (var image = new MemoryStream())
            {
                var emitted = compilation.Emit(image);
                foreach (var d in emitted.Diagnostics.Where(d => d.Severity >= DiagnosticSeverity.Warning))
                {
                    var span = d.Location.GetMappedLineSpan();
                    results.Errors.Add(new CompilerError(span.Path ?? "", span.StartLinePosition.Line + 1, span.StartLinePosition.Character + 1, d.Id, d.GetMessage())
                    {
                        IsWarning = d.Severity == DiagnosticSeverity.Warning
                    });
                }
                if (emitted.Success)
                    results.CompiledAssembly = Assembly.Load(image.ToArray());
            }
            return results;
        }

        private static List<MetadataReference> getReferences(IEnumerable<string> named)
        {
            var paths = new List<string>();
            string trusted = AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES") as string;
            if (trusted != null)
                paths.AddRange(trusted.Split(Path.PathSeparator));
            paths.AddRange(AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && !string.IsNullOrEmpty(a.Location)).Select(a => a.Location));
            foreach (var n in named)
            {
                string path = resolve(n);
                if (path != null) paths.Add(path);
            }

            // One reference per assembly name: the first found (the runtime's before the rest).
            return paths.Where(File.Exists)
                .GroupBy(p => Path.GetFileNameWithoutExtension(p), StringComparer.OrdinalIgnoreCase)
                .Select(g => _references.GetOrAdd(g.First(), p => MetadataReference.CreateFromFile(p)))
                .ToList();
        }

        /// <summary>
        /// A file path as it is, else the file of that name in the runtime's or the program's
        /// folder; null when there is none.
        /// </summary>
        private static string resolve(string reference)
        {
            if (string.IsNullOrEmpty(reference)) return null;
            if (File.Exists(reference)) return Path.GetFullPath(reference);
            string file = reference.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) ? reference : reference + ".dll";
            foreach (var dir in new[] { Path.GetDirectoryName(typeof(object).Assembly.Location), AppContext.BaseDirectory })
            {
                if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir)) continue;
                string found = Directory.EnumerateFiles(dir, "*.dll").FirstOrDefault(f => string.Equals(Path.GetFileName(f), file, StringComparison.OrdinalIgnoreCase));
                if (found != null) return found;
            }
            return null;
        }
    }
}
