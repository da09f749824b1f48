// Stands in for Unity's UNET weaver: puts a call to UnityEngine.Networking.RemoteCall.Intercept at the start of every [Command], [ClientRpc] and [TargetRpc] method.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;

namespace UnityWeaver;

// Unity's weaver turns each remote method into a stub that sends it and a handler that runs it. This
// stand-in leaves the decision to the engine stand-in at run time: every instance void method that
// carries UnityEngine.Networking.CommandAttribute, ClientRpcAttribute or TargetRpcAttribute gets as its
// first statement
//   if (UnityEngine.Networking.RemoteCall.Intercept(this, "MethodName", new object[] { arg1, arg2, ... })) return;
// (arguments in order, value types boxed, ref/out arguments by their current value). The woven assembly
// holds an internal static class UNetWoven; an assembly that has it is left alone, so running the
// weaver again (incremental builds) changes nothing. Methods that cannot be woven (static, non-void, not
// in a NetworkBehaviour, a pointer or ref-struct parameter) are skipped with a warning. A UnityEngine
// without RemoteCall at all leaves the assembly unwoven with a warning; an Intercept of another shape
// is an error.
public static class UNetWeaver
{
    public const string Tool = "UNetWeaver";
    public const string MarkerTypeName = "UNetWoven";

    private const string NetworkingNamespace = "UnityEngine.Networking";
    private const string NetworkBehaviourFullName = "UnityEngine.Networking.NetworkBehaviour";
    private const string RemoteCallTypeName = "RemoteCall";
    private const string InterceptMethodName = "Intercept";

    private static readonly string[] RemoteAttributes =
    {
        "UnityEngine.Networking.CommandAttribute",
        "UnityEngine.Networking.ClientRpcAttribute",
        "UnityEngine.Networking.TargetRpcAttribute",
    };

    // Weaves the assembly at assemblyPath in place. False when an error was reported.
    public static bool Run(string assemblyPath, IList<string> searchDirectories, TextWriter log)
    {
        if (!File.Exists(assemblyPath))
        {
            log.WriteLine(Tool + " : error UNW0001: no assembly at " + assemblyPath);
            return false;
        }

        using var resolver = new DefaultAssemblyResolver();
        foreach (string dir in searchDirectories)
        {
            if (Directory.Exists(dir)) resolver.AddSearchDirectory(dir);
            else log.WriteLine(Tool + " : warning UNW0002: reference directory not found: " + dir);
        }
        string own = Path.GetDirectoryName(Path.GetFullPath(assemblyPath));
        if (!searchDirectories.Contains(own)) resolver.AddSearchDirectory(own);

        string pdbPath = Path.ChangeExtension(assemblyPath, ".pdb");
        using ModuleDefinition module = Read(assemblyPath, pdbPath, resolver, log, out bool pdbFile);
        if (module.GetType(MarkerTypeName) != null)
        {
            log.WriteLine(Tool + ": " + Path.GetFileName(assemblyPath) + " is already woven");
            return true;
        }

        var targets = new List<MethodDefinition>();
        bool ok = true;
        foreach (TypeDefinition type in module.GetTypes())
        {
            foreach (MethodDefinition method in type.Methods)
            {
                string attribute = RemoteAttribute(method);
                if (attribute == null) continue;
                string problem = Unweavable(method);
                if (problem != null)
                {
                    log.WriteLine(Where(method) + ": warning UNW0010: [" + attribute + "] " + method.FullName + " is not woven: " + problem);
                    continue;
                }
                targets.Add(method);
            }
        }

        if (targets.Count == 0)
        {
            log.WriteLine(Tool + ": no [Command]/[ClientRpc]/[TargetRpc] method in " + Path.GetFileName(assemblyPath) + "; left as it is");
            return true;
        }

        MethodReference intercept = FindIntercept(module, log, out bool missing);
        if (intercept == null) return missing; // no RemoteCall at all: a warning, not an error

        foreach (MethodDefinition method in targets)
        {
            try { Weave(method, intercept); }
            catch (Exception e)
            {
                log.WriteLine(Where(method) + ": error UNW0011: weaving " + method.FullName + " failed: " + e.Message);
                ok = false;
            }
        }
        if (!ok) return false;

        module.Types.Add(new TypeDefinition("", MarkerTypeName,
            TypeAttributes.NotPublic | TypeAttributes.Abstract | TypeAttributes.Sealed | TypeAttributes.BeforeFieldInit,
            module.TypeSystem.Object));

        Write(module, assemblyPath, pdbPath, pdbFile);
        log.WriteLine(Tool + ": wove " + targets.Count + " remote method(s) in " + Path.GetFileName(assemblyPath));
        return true;
    }

    // ---- reading and writing -------------------------------------------------------------------

    private static ModuleDefinition Read(string assemblyPath, string pdbPath, IAssemblyResolver resolver, TextWriter log, out bool pdbFile)
    {
        // Everything is read into memory, so the files can be replaced afterwards.
        byte[] image = File.ReadAllBytes(assemblyPath);
        pdbFile = File.Exists(pdbPath);
        try
        {
            var withSymbols = new ReaderParameters
            {
                AssemblyResolver = resolver,
                ReadingMode = ReadingMode.Immediate,
                ReadSymbols = true,
                SymbolReaderProvider = new DefaultSymbolReaderProvider(throwIfNoSymbol: false),
            };
            if (pdbFile) withSymbols.SymbolStream = new MemoryStream(File.ReadAllBytes(pdbPath));
            return ModuleDefinition.ReadModule(new MemoryStream(image), withSymbols);
        }
        catch (Exception e) when (e is SymbolsNotMatchingException || e is SymbolsNotFoundException || e is BadImageFormatException || e is InvalidOperationException || e is NotSupportedException)
        {
            log.WriteLine(Tool + " : warning UNW0003: the debug symbols of " + Path.GetFileName(assemblyPath) + " cannot be read (" + e.Message + "); weaving without them");
            pdbFile = false;
            return ModuleDefinition.ReadModule(new MemoryStream(image), new ReaderParameters
            {
                AssemblyResolver = resolver,
                ReadingMode = ReadingMode.Immediate,
                ReadSymbols = false,
            });
        }
    }

    private static void Write(ModuleDefinition module, string assemblyPath, string pdbPath, bool pdbFile)
    {
        var parameters = new WriterParameters { DeterministicMvid = true };
        MemoryStream pdb = null;
        if (module.HasSymbols && module.SymbolReader != null)
        {
            parameters.WriteSymbols = true;
            parameters.SymbolWriterProvider = module.SymbolReader.GetWriterProvider();
            // With an embedded pdb after all, the stray file is left as it is.
            if (pdbFile && !(parameters.SymbolWriterProvider is EmbeddedPortablePdbWriterProvider)) parameters.SymbolStream = pdb = new MemoryStream();
        }

        var image = new MemoryStream();
        module.Write(image, parameters);

        // Written whole beside the target, then moved over it: a failure never leaves half a file.
        if (pdb != null) Replace(pdbPath, pdb.ToArray());
        Replace(assemblyPath, image.ToArray());
    }

    private static void Replace(string path, byte[] bytes)
    {
        string temp = path + ".weaving";
        File.WriteAllBytes(temp, bytes);
        File.Move(temp, path, overwrite: true);
    }

    // ---- what is woven -------------------------------------------------------------------------

    private static string RemoteAttribute(MethodDefinition method)
    {
        if (!method.HasCustomAttributes) return null;
        foreach (CustomAttribute attribute in method.CustomAttributes)
        {
            string name = attribute.AttributeType.FullName;
            if (Array.IndexOf(RemoteAttributes, name) >= 0)
            {
                string shortName = attribute.AttributeType.Name;
                return shortName.EndsWith("Attribute") ? shortName.Substring(0, shortName.Length - "Attribute".Length) : shortName;
            }
        }
        return null;
    }

    // Why the method cannot be woven, or null.
    private static string Unweavable(MethodDefinition method)
    {
        // Unity's own UNET weaver fails the build with an error for a static or non-void
        // [Command], [ClientRpc] or [TargetRpc] method. This stub only warns and leaves such a
        // method unwoven.
        if (method.IsStatic) return "it is static (remote methods are instance methods of a NetworkBehaviour)";
        if (method.ReturnType.MetadataType != MetadataType.Void) return "it returns " + method.ReturnType.FullName + " (remote methods are void)";
        if (!method.HasBody) return "it has no body";
        if (!IsNetworkBehaviour(method.DeclaringType)) return "its class does not derive from " + NetworkBehaviourFullName;
        // Unity's weaver also requires Command names to start with Cmd, ClientRpc names with Rpc
        // and TargetRpc names with Target. It also requires a TargetRpc to take a
        // NetworkConnection first, and it rejects parameter types it cannot serialize. This stub
        // checks none of these; it rejects only parameters that cannot be placed in an object[].
        foreach (ParameterDefinition parameter in method.Parameters)
        {
            TypeReference type = Strip(parameter.ParameterType);
            if (type is ByReferenceType byRef) type = Strip(byRef.ElementType);
            if (type is PointerType || type is FunctionPointerType || type is ByReferenceType || IsByRefLike(type))
                return "parameter '" + parameter.Name + "' of type " + parameter.ParameterType.FullName + " cannot be put in an object[]";
        }
        return null;
    }

    private static bool IsNetworkBehaviour(TypeDefinition type)
    {
        TypeReference current = type.BaseType;
        while (current != null)
        {
            if (current.FullName == NetworkBehaviourFullName) return true;
            TypeDefinition definition;
            try { definition = current.Resolve(); }
            catch (AssemblyResolutionException) { return false; }
            if (definition == null) return false;
            current = definition.BaseType;
        }
        return false;
    }

    private static bool IsByRefLike(TypeReference type)
    {
        if (!type.IsValueType || type.IsGenericParameter) return false;
        try
        {
            TypeDefinition definition = type.Resolve();
            return definition != null && definition.CustomAttributes.Any(a => a.AttributeType.FullName == "System.Runtime.CompilerServices.IsByRefLikeAttribute");
        }
        catch (AssemblyResolutionException)
        {
            return false;
        }
    }

    private static TypeReference Strip(TypeReference type)
    {
        while (type is IModifierType modified) type = modified.ElementType;
        while (type is PinnedType pinned) type = pinned.ElementType;
        return type;
    }

    private static MethodReference FindIntercept(ModuleDefinition module, TextWriter log, out bool missing)
    {
        missing = false;
        AssemblyNameReference unity = module.AssemblyReferences.FirstOrDefault(r => r.Name == "UnityEngine");
        if (unity == null)
        {
            log.WriteLine(Tool + " : error UNW0020: " + module.Name + " has remote methods but does not reference UnityEngine");
            return null;
        }

        TypeDefinition remoteCall;
        try
        {
            remoteCall = new TypeReference(NetworkingNamespace, RemoteCallTypeName, module, unity).Resolve();
        }
        catch (AssemblyResolutionException e)
        {
            log.WriteLine(Tool + " : error UNW0021: cannot find " + unity.FullName + " in the reference directories given (" + e.Message + ")");
            return null;
        }
        if (remoteCall == null)
        {
            missing = true;
            log.WriteLine(Tool + " : warning UNW0022: UnityEngine has no type " + NetworkingNamespace + "." + RemoteCallTypeName
                + " yet: " + module.Name + " is left unwoven (and unmarked, so a later build weaves it)");
            return null;
        }

        MethodDefinition intercept = remoteCall.Methods.FirstOrDefault(m =>
            m.Name == InterceptMethodName && m.IsStatic && m.IsPublic
            && m.ReturnType.MetadataType == MetadataType.Boolean
            && m.Parameters.Count == 3
            && m.Parameters[0].ParameterType.FullName == NetworkBehaviourFullName
            && m.Parameters[1].ParameterType.MetadataType == MetadataType.String
            && m.Parameters[2].ParameterType is ArrayType array && array.IsVector && array.ElementType.MetadataType == MetadataType.Object);
        if (intercept == null)
        {
            log.WriteLine(Tool + " : error UNW0023: UnityEngine has no method public static bool " + NetworkingNamespace + "." + RemoteCallTypeName
                + "." + InterceptMethodName + "(NetworkBehaviour, string, object[])");
            return null;
        }
        return module.ImportReference(intercept);
    }

    // ---- the rewrite ---------------------------------------------------------------------------

    // Prepends if (RemoteCall.Intercept(this, name, new object[] { args })) return;.
    private static void Weave(MethodDefinition method, MethodReference intercept)
    {
        ModuleDefinition module = method.Module;
        MethodBody body = method.Body;
        body.SimplifyMacros(); // long branch forms: offsets grow

        Instruction first = body.Instructions[0];
        var scopesAtStart = new List<ScopeDebugInformation>();
        if (method.DebugInformation != null && method.DebugInformation.Scope != null)
            ScopesAtStart(method.DebugInformation.Scope, scopesAtStart);
        var code = new List<Instruction>
        {
            Instruction.Create(OpCodes.Ldarg_0),
            Instruction.Create(OpCodes.Ldstr, method.Name),
            Instruction.Create(OpCodes.Ldc_I4, method.Parameters.Count),
            Instruction.Create(OpCodes.Newarr, module.TypeSystem.Object),
        };
        for (int i = 0; i < method.Parameters.Count; i++)
        {
            ParameterDefinition parameter = method.Parameters[i];
            code.Add(Instruction.Create(OpCodes.Dup));
            code.Add(Instruction.Create(OpCodes.Ldc_I4, i));
            code.Add(Instruction.Create(OpCodes.Ldarg, parameter));
            TypeReference type = Strip(parameter.ParameterType);
            if (type is ByReferenceType byRef)
            {
                type = Strip(byRef.ElementType);
                code.Add(Instruction.Create(OpCodes.Ldobj, type));
            }
            if (type.IsValueType || type.IsGenericParameter)
                code.Add(Instruction.Create(OpCodes.Box, type));
            code.Add(Instruction.Create(OpCodes.Stelem_Ref));
        }
        code.Add(Instruction.Create(OpCodes.Call, intercept));
        code.Add(Instruction.Create(OpCodes.Brfalse, first));
        code.Add(Instruction.Create(OpCodes.Ret));

        ILProcessor il = body.GetILProcessor();
        foreach (Instruction instruction in code) il.InsertBefore(first, instruction);

        FixDebugInfo(method, code[0], scopesAtStart);
        body.OptimizeMacros();
    }

    // The added code gets a hidden sequence point (the debugger steps over it), and the scopes that began the method still do.
    private static void FixDebugInfo(MethodDefinition method, Instruction newFirst, List<ScopeDebugInformation> scopesAtStart)
    {
        MethodDebugInformation debug = method.DebugInformation;
        if (debug == null) return;
        if (debug.HasSequencePoints)
        {
            Document document = debug.SequencePoints[0].Document;
            debug.SequencePoints.Insert(0, new SequencePoint(newFirst, document)
            {
                StartLine = 0xfeefee, EndLine = 0xfeefee, StartColumn = 0, EndColumn = 0,
            });
        }
        foreach (ScopeDebugInformation scope in scopesAtStart) scope.Start = new InstructionOffset(newFirst);
    }

    // Read before the insertion, while the old first instruction is still at offset 0.
    private static void ScopesAtStart(ScopeDebugInformation scope, List<ScopeDebugInformation> found)
    {
        if (!scope.Start.IsEndOfMethod && scope.Start.Offset == 0) found.Add(scope);
        if (scope.HasScopes)
            foreach (ScopeDebugInformation inner in scope.Scopes) ScopesAtStart(inner, found);
    }

    private static string Where(MethodDefinition method)
    {
        MethodDebugInformation debug = method.DebugInformation;
        if (debug != null && debug.HasSequencePoints)
        {
            SequencePoint point = debug.SequencePoints.FirstOrDefault(p => !p.IsHidden);
            if (point != null && point.Document != null)
                return point.Document.Url + "(" + point.StartLine + "," + point.StartColumn + ")";
        }
        return Tool + " ";
    }
}
