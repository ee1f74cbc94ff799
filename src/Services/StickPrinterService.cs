/*
 * Prints a document through the host, falling back to the host's sticker printer when no printer
 * is passed and throwing InvalidOperationException when the host has none.
 */
using System;
using Plugin.App.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Print;

namespace Plugin.App.Services
{
    public class StickPrinterService : IStickPrinterService
    {
        private readonly IOperationService _operationService;

        public StickPrinterService(IOperationService operationService)
        {
            _operationService = operationService;
        }

        public void Print(IPrinterRef printer, Document document)
        {
            // When this throws, nothing reaches the host's Print.
            _operationService.Print(
                printer ?? _operationService.GetStickerPrinter()
                ?? throw new InvalidOperationException("Принтер этикеток не настроен"),
                document);
        }
    }
}
