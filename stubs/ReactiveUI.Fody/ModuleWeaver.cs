// Stands in for ReactiveUI.Fody's weaver: each [Reactive] auto-property of a ReactiveObject subclass
// gets the setter this.RaiseAndSetIfChanged(ref <backing field>, value, "<Name>"), and loses the attribute.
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
        var raise = ModuleDefinition.ImportReference(FindTypeDefinition("ReactiveUI.IReactiveObjectExtensions")
            .Methods.Single(m => m.Name == "RaiseAndSetIfChanged"));
        foreach (var type in ModuleDefinition.GetTypes().Where(IsReactiveObject))
        foreach (var property in type.Properties)
        {
            // Only [Reactive] is woven here; ReactiveUI.Fody also rewrites [ObservableAsProperty]
            // properties, which this stub leaves as they are.
            var attribute = property.CustomAttributes
                .FirstOrDefault(a => a.AttributeType.FullName == "ReactiveUI.Fody.Helpers.ReactiveAttribute");
            if (attribute == null)
                continue;
            var field = (FieldReference)property.SetMethod.Body.Instructions.Single(i => i.OpCode == OpCodes.Stfld).Operand;
            var call = new GenericInstanceMethod(raise) { GenericArguments = { type, property.PropertyType } };
            var il = property.SetMethod.Body.Instructions;
            il.Clear();
            il.Add(Instruction.Create(OpCodes.Ldarg_0));
            il.Add(Instruction.Create(OpCodes.Ldarg_0));
            il.Add(Instruction.Create(OpCodes.Ldflda, field));
            il.Add(Instruction.Create(OpCodes.Ldarg_1));
            il.Add(Instruction.Create(OpCodes.Ldstr, property.Name));
            il.Add(Instruction.Create(OpCodes.Call, call));
            il.Add(Instruction.Create(OpCodes.Pop));
            il.Add(Instruction.Create(OpCodes.Ret));
            property.CustomAttributes.Remove(attribute);
            WriteMessage($"ReactiveUI.Fody stand-in: {type.Name}.{property.Name} raises its change", MessageImportance.High);
        }
    }

    private static bool IsReactiveObject(TypeDefinition type)
    {
        for (var baseType = type.BaseType; baseType != null; baseType = baseType.Resolve().BaseType)
            if (baseType.FullName == "ReactiveUI.ReactiveObject")
                return true;
        return false;
    }
}
