// Stand-in for ReactiveUI.Fody's weaver (not served): [Reactive] setters become RaiseAndSetIfChanged.
using System.Collections.Generic;
using System.Linq;
using Fody;
using Mono.Cecil;
using Mono.Cecil.Cil;

public class ModuleWeaver : BaseModuleWeaver
{
    public override IEnumerable<string> GetAssembliesForScanning()
    {
        yield return "ReactiveUI";
    }

    public override void Execute()
    {
        var reactiveObject = FindTypeDefinition("ReactiveUI.ReactiveObject");
        var raiseAndSet = ModuleDefinition.ImportReference(FindTypeDefinition("ReactiveUI.IReactiveObjectExtensions")
            .Methods.Single(m => m.Name == "RaiseAndSetIfChanged"));
        // Only [Reactive] setters are rewritten here; ReactiveUI.Fody's weaver also turns
        // [ObservableAsProperty] properties into getters backed by an ObservableAsPropertyHelper.
        foreach (var type in ModuleDefinition.GetTypes().Where(t => DerivesFrom(t, reactiveObject)))
        foreach (var property in type.Properties.Where(p => p.CustomAttributes.Any(a => a.AttributeType.FullName == "ReactiveUI.Fody.Helpers.ReactiveAttribute")))
        {
            var field = type.Fields.Single(f => f.Name == $"<{property.Name}>k__BackingField");
            var call = new GenericInstanceMethod(raiseAndSet);
            call.GenericArguments.Add(type);
            call.GenericArguments.Add(property.PropertyType);
            var setter = property.SetMethod;
            setter.Body.Instructions.Clear();
            setter.DebugInformation.SequencePoints.Clear();
            var il = setter.Body.GetILProcessor();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldflda, field);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Ldstr, property.Name);
            il.Emit(OpCodes.Call, call);
            il.Emit(OpCodes.Pop);
            il.Emit(OpCodes.Ret);
        }
    }

    private static bool DerivesFrom(TypeDefinition type, TypeDefinition baseType)
    {
        for (var current = type.BaseType; current != null; current = current.Resolve()?.BaseType)
            if (current.FullName == baseType.FullName)
                return true;
        return false;
    }
}
