using Resto.Front.Api.Data.Print;

namespace Plugin.App.Interfaces
{
    public interface IStickPrinterService
    {
        /// <summary>
        /// A null printer means the sticker printer that the host has set up.
        /// </summary>
        void Print(IPrinterRef printer, Document document);
    }
}
