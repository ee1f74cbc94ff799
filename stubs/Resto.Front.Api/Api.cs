// Stands in for the host's API: only the namespaces and members that the plug-in calls.
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    /// <summary>The class of a plug-in that the host creates; the host disposes it when it unloads the plug-in.</summary>
    public interface IFrontPlugin : IDisposable
    {
    }

    /// <summary>What the host hands its plug-ins.</summary>
    public static class PluginContext
    {
        public static IOperationService Operations { get; set; }
        public static IPluginIntegrationService Integration { get; set; }
    }

    public interface IOperationService
    {
        IReadOnlyList<IProductGroup> GetProductGroups();

        /// <summary>The sticker printer set up in the host, or null when there is none.</summary>
        IPrinterRef GetStickerPrinter();

        void Print(IPrinterRef printer, Document document);
    }

    public interface IPluginIntegrationService
    {
        /// <summary>Adds a button to the plug-ins menu; disposing the result removes it.</summary>
        IDisposable AddButton(string caption, Action<IViewManager> callback);
    }
}

namespace Resto.Front.Api.Data.Assortment
{
    public interface IProductGroup
    {
        Guid Id { get; }
        string Name { get; }
        IProductGroup Parent { get; }
    }
}

namespace Resto.Front.Api.Data.Print
{
    public interface IPrinterRef
    {
        string Name { get; }
    }

    public class Document
    {
        public XElement Markup { get; set; }
    }
}

namespace Resto.Front.Api.UI
{
    /// <summary>The host's dialogs; the plug-in only hands it on.</summary>
    public interface IViewManager
    {
    }
}
