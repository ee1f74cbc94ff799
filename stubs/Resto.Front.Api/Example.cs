// The host example: fills the in-memory host, loads the plug-in the way the host does and presses its menu button.
// Usage: mono Resto.Front.Api.exe <path to Plugin.App.dll>
using System;
using System.Linq;
using System.Reflection;
using Resto.Front.Api.Data.Assortment;

namespace Resto.Front.Api
{
    public static class Example
    {
        public static void Main(string[] args)
        {
            var host = new InMemoryHost { StickerPrinter = new Printer { Name = "Принтер этикеток" } };
            var drinks = new ProductGroup { Name = "Напитки" };
            host.ProductGroups.AddRange(new IProductGroup[]
            {
                drinks, new ProductGroup { Name = "Чай", Parent = drinks }, new ProductGroup { Name = "Кофе", Parent = drinks },
                new ProductGroup { Name = "Десерты" }
            });
            PluginContext.Operations = host;
            PluginContext.Integration = host;

            Type[] types;
            try { types = Assembly.LoadFrom(args[0]).GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types; } // Mono: the WPF types do not load
            var pluginType = types.Single(t => t != null && t.GetInterfaces().Contains(typeof(IFrontPlugin)));
            using var plugin = (IFrontPlugin)Activator.CreateInstance(pluginType);
            foreach (var button in host.Buttons.ToList())
            {
                Console.WriteLine($"Host: pressing \"{button.Key}\"");
                button.Value(host);
            }
        }
    }
}
