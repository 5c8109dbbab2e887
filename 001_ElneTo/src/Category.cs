using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace ElneTo
{
    /// <summary>
    /// One level of the category tree: the full path name and the short name shown in lists.
    /// </summary>
    public class Category
    {
        public long CategoryId { get; set; }
        public string CategoryName { get; set; }
        public string CategoryBriefName { get; set; }

        public Category Copy()
        {
            return new Category
            {
                CategoryId = CategoryId,
                CategoryName = CategoryName,
                CategoryBriefName = CategoryBriefName
            };
        }

        /// <summary>
        /// The id, as the shipping rate request sends it.
        /// </summary>
        public override string ToString()
        {
            return CategoryId.ToString();
        }

        /// <summary>
        /// The children of the given category, parentId 0 giving the top level. An empty list
        /// means the parent is a leaf.
        /// </summary>
        public static async Task<List<Category>> GetCategoriesForParentAsync(long parentId)
        {
            JObject resp = await LandeTor.GetCategoriesAsync(parentId);

            var categories = new List<Category>();
            foreach (var cat in resp["getCategoriesResponse"]["categories"])
            {
                long.TryParse(BaseModel.ExtractString(cat["categoryId"]), out long categoryId);
                categories.Add(new Category
                {
                    CategoryId = categoryId,
                    CategoryName = BaseModel.ExtractString(cat["categoryName"]),
                    CategoryBriefName = BaseModel.ExtractString(cat["categoryBriefName"])
                });
            }
            return categories;
        }
    }
}
