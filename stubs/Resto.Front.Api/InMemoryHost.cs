// Stands in for the host program: a plain in-memory host holding the product groups and the printer it is given.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    public class InMemoryHost : IOperationService, IPluginIntegrationService, IViewManager
    {
        public List<IProductGroup> ProductGroups { get; } = new();
        public IPrinterRef StickerPrinter { get; set; }

        /// <summary>The plug-ins menu: each button's caption and what pressing it does.</summary>
        public Dictionary<string, Action<IViewManager>> Buttons { get; } = new();

        public IReadOnlyList<IProductGroup> GetProductGroups() => ProductGroups;

        public IPrinterRef GetStickerPrinter() => StickerPrinter;

        /// <summary>
        /// Writes the printer's name and the markup's text to the console, where the real host
        /// sends the document to the printer.
        /// </summary>
        public void Print(IPrinterRef printer, Document document) =>
            Console.WriteLine($"[{printer.Name}] {document.Markup.Value}");

        public IDisposable AddButton(string caption, Action<IViewManager> callback)
        {
            Buttons.Add(caption, callback);
            return new ButtonRegistration(() => Buttons.Remove(caption));
        }

        private sealed class ButtonRegistration : IDisposable
        {
            private readonly Action _remove;
            public ButtonRegistration(Action remove) => _remove = remove;
            public void Dispose() => _remove();
        }
    }

    public class ProductGroup : IProductGroup
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
        public IProductGroup Parent { get; set; }
    }

    public class Printer : IPrinterRef
    {
        public string Name { get; set; }
    }
}
