/*
 * Turns the host's flat list of product groups into a tree of fresh checkbox models, linking each
 * model under its parent by id.
 */
using System.Collections.Generic;
using System.Linq;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Resto.Front.Api;

namespace Plugin.App.Services
{
    public class ProductGroupService : IProductGroupService
    {
        private readonly IOperationService _operationService;

        public ProductGroupService(IOperationService operationService)
        {
            _operationService = operationService;
        }

        /// <summary>
        /// Builds fresh models from the host's flat list. A group whose parent is not in the list
        /// is a root.
        /// </summary>
        public List<ProductGroupCheckboxModel> GetProductGroups()
        {
            // The host's list is read once, and every model starts unticked and with no children.
            var models = _operationService.GetProductGroups().Select(group => new ProductGroupCheckboxModel
            {
                Id = group.Id,
                Name = group.Name,
                ParentId = group.Parent?.Id
            }).ToList();
            // ToDictionary throws if the host lists the same id twice.
            var byId = models.ToDictionary(model => model.Id);

            var roots = new List<ProductGroupCheckboxModel>();
            // Every model is in byId before linking, so a child listed before its parent still
            // lands under it, and children keep the list's order; for example, the list tea,
            // orphan, drinks gives the roots orphan and drinks, with tea under drinks.
            foreach (var model in models)
            {
                if (model.ParentId is { } parentId && byId.TryGetValue(parentId, out var parent))
                    parent.Children.Add(model);
                else
                    roots.Add(model);
            }

            return roots;
        }
    }
}
