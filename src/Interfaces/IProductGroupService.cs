using System.Collections.Generic;
using Plugin.App.Models;

namespace Plugin.App.Interfaces
{
    public interface IProductGroupService
    {
        /// <summary>
        /// The root groups of the host's product-group tree, unticked.
        /// </summary>
        List<ProductGroupCheckboxModel> GetProductGroups();
    }
}
