using System;
using System.Collections.Generic;
using System.Linq;

namespace ElneTo {
    public class ItemSpecifics {
        /// <summary>
        /// These categories represent a path of categories that the user has chosen in a category tree.
        /// </summary>
        public List<Category> Categories { get; private set; }

        /// <summary>
        /// A list of item specific fields that the current category has available for the item
        /// </summary>
        public List<AvailableTrait> AvailableTraits { get; private set; }

        /// <summary>
        /// A list of traits that have been applied to an item (as specified by the user)
        /// </summary>
        public List<AppliedTrait> AppliedTraits { get; private set; }


        /// <summary>
        /// The list is created on first use. AddCategory and the category-removal methods set it
        /// back to null, so traits from an old category don't carry over.
        /// </summary>
        public void AddTrait(AvailableTrait t, bool atBeginning=false) {
            if(AvailableTraits == null) {
                AvailableTraits = new List<AvailableTrait>();
            }
            if(atBeginning) {
                AvailableTraits.Insert(0, t);
            }else {
                AvailableTraits.Add(t);
            }
        }

        /// <summary>
        /// Returns a string of categories separated by a '>'
        /// </summary>
        public string GetCategoriesAsString() {
            if(Categories != null && Categories.Count > 0) {
                return string.Join(" > ", Categories.Select(category=>category.CategoryBriefName));
            }
            return "";
        }

        /// <summary>
        /// Update an AppliedTrait. This will remove the original AppliedTrait and will add a new one with the 
        /// given value. Use this on the user-applied traits, to keep track of which were applied by the user.
        /// </summary>
        public void UpdateAppliedTrait(string name, string[] value) {
            if(AppliedTraits == null) {
                AppliedTraits = new List<AppliedTrait>();
            }

            AppliedTrait originalTrait = GetAppliedTrait(name);
            if(originalTrait != null) {
                // The old entry is removed before the new one is added, so the list never holds
                // two entries with the same name.
                AppliedTraits.Remove(originalTrait);
            }

            //Make sure the Google trait is first
            if(AvailableTrait.GoogleAttributesToHighlight.Contains(name)) {
                AppliedTraits.Insert(0, new AppliedTrait(name, value));
            }else {
                AppliedTraits.Add(new AppliedTrait(name, value));
            }
        }

        /// <summary>
        /// Returns a copy of this object that is identical in _every_ way to this original object.
        /// </summary>
        public ItemSpecifics Copy() {
            // Categories, traits and value arrays are all copied. Changing a collection in the
            // copy does not change this object.
            return new ItemSpecifics() {
                Categories = Categories?.Select(cat=>cat.Copy())?.ToList(),
                AvailableTraits = AvailableTraits?.Select(trait=>trait.Copy())?.ToList(),
                AppliedTraits = AppliedTraits?.Select(trait=>trait.Copy())?.ToList()
            }; 
        }
        /// <summary>
        /// Returns the name of the category at this index in the path of categories. 
        /// Returns null if there is no category at this index.
        /// </summary>
        public string GetCategoryNameAt(int i) {
            // Only the upper bound is checked. A negative index is passed through to the list
            // indexer.
            if(Categories == null || Categories.Count <= i) {
                return null;
            }
            return Categories[i].CategoryBriefName;
        }

        /// <summary>
        /// Returns a string with the value of an applied trait. Separate each item in the value with a comma. 
        /// If the key does not exist as a key of an applied trait, null is returned.
        /// </summary>
        public string GetAppliedTraitValuesAsStr(string key) {
            var appliedTrait = GetAppliedTrait(key);
            if(appliedTrait == null) {
                return null;
            }
            string appliedValue = "";
            int position = 0;
            foreach(var val in appliedTrait.Value) {
                appliedValue += val;
                // The last element is found by its position in the loop, so a repeated value is
                // separated like any other. For example, ["a","b","a"] gives "a, b, a".
                if(++position == appliedTrait.Value.Length) {
                    //if last in array
                    break;
                }
                //otherwise, separate with comma
                appliedValue += ", ";
            }
            return appliedValue;
        }

        /// <summary>
        /// Each value becomes its own [name, value] pair. For example, Colour=["Red","Blue"] gives
        /// ["Colour","Red"] and ["Colour","Blue"]. With no applied traits, the result is an empty
        /// list.
        /// </summary>
        public object GetAllAppliedTraitsForAPI() {
            var appliedTraits = new List<object>();
            if(AppliedTraits == null) {
                return appliedTraits;
            }

            foreach(var appliedTrait in AppliedTraits) {
                foreach(string val in appliedTrait.Value) {
                    appliedTraits.Add(new string[]{appliedTrait.Name, val});
                }
            }

            return appliedTraits;
        }
        /// <summary>
        /// Add the given list of categories to this ItemSpecifics object. Most likely, these categories will be the 
        /// parent categories of an already existing category. The list of categories should have the base category first and
        /// the top-most category last.
        /// </summary>
        public void AddCategories(List<Category> categories) {
            // Each AddCategory call appends, so the list order is kept as given. Each call also
            // clears AvailableTraits.
            foreach(var c in categories) {
                AddCategory(c);
            }
        }

        /// <summary>
        /// Deletes all categories that have been added to this ItemSpecifics.
        /// </summary>
        public void RemoveAllCategories() {
            AvailableTraits = null;
            if(Categories != null) {
                Categories.Clear();
            }
        }

        /// <summary>
        /// By default, this adds the category to the last leaf of the category tree. Other leaves will be removed
        /// after the addition of the category. However, if an index is given, the category will be added at that point
        /// in the tree. 
        /// </summary>
        public void AddCategory(Category c, int index=-1) {
            // Traits belong to the leaf category, so any change to the path throws them away and
            // they must be fetched again.
            AvailableTraits = null;

            if(Categories == null) {
                Categories = new List<Category>();
            }
            if(index != -1) {
                // An index other than -1 is passed to List.Insert unchecked. Values outside
                // 0..Count throw.
                Categories.Insert(index, c);
            }else {
                Categories.Add(c);
            }
        }

        /// <summary>
        /// Returns true if there is at least one category that has been added, false otherwise.
        /// </summary>
        public bool HaveCategoriesBeenChosen() {
            return Categories != null && Categories.Count > 0;
        }

        /// <summary>
        /// ItemSpecifics has an ordered list of Category added. This function removes the last category. 
        /// </summary>
        public void RemoveLastCategory() {
            // Traits are cleared even when there is no category to remove.
            AvailableTraits = null;

            if(Categories == null || Categories.Count == 0) {
                return;
            }
            Categories.RemoveAt(Categories.Count - 1);
        }

        /// <summary>
        /// Finds the category ID of the category last chosen by the user.
        /// </summary>
        public long GetParentCategoryId() {
            if(Categories != null && Categories.Count > 0) {
                return Categories[Categories.Count-1].CategoryId;
            }
            // Returns 0 when no category has been chosen.
            return 0;
        }

        /// <summary>
        /// Removes the categories in the category tree starting from the given category and ending at the last category in the tree.
        /// </summary>
        public void RemoveCategoriesStartingAt(Category category) {
            // Traits are cleared before the null check, so even a call with null drops them.
            AvailableTraits = null;
            // A category that isn't in the path, or no path yet, leaves the path as it is.
            if(category == null || Categories == null || !Categories.Contains(category)) {
                return;
            }
            // The filter uses each category's first position, so repeated categories are judged by
            // where they first appear.
            int index = Categories.IndexOf(category);
            var filteredCategories = Categories.Where(cat=>Categories.IndexOf(cat) < index);
            // This assigns a new list instead of changing the old one. Any code holding the
            // previous Categories list keeps the old contents.
            Categories = filteredCategories.ToList();
        }

        /// <summary>
        /// Returns the value that the user has applied to the key (trait name) given. If the trait has not been applied by the user yet,
        /// null is returned.
        /// </summary>
        public string[] GetTraitValue(string key) {
            var appliedTrait = GetAppliedTrait(key);
            if(appliedTrait == null) {
                return null;
            }
            return appliedTrait.Value;
        }

        /// <summary>
        /// Returns the AppliedTrait object for the given trait (the trait's name). If the trait has not been applied, null is returned.
        /// </summary>
        public AppliedTrait GetAppliedTrait(string key) {
            if(AppliedTraits != null) {
                foreach(var appliedTrait in AppliedTraits) {
                    // Names are compared exactly, with case counting. The first match is returned.
                    if(appliedTrait.Name == key) {
                        return appliedTrait;
                    }
                }
            }
            return null;
        }
    }

    public class AppliedTrait {
        public string Name { get; set;}

        /// <summary>
        /// This is an array because the user may have selected multiple values for a particular trait.
        /// </summary>
        public string[] Value { get; set;}

        public AppliedTrait(string name, string[] value){
            Value = value;
            Name = name;
        }

        /// <summary>
        /// Returns a copy of this object that is identical in _every_ way to the original.
        /// </summary>
        public AppliedTrait Copy() {
            // The array is copied, but the strings themselves are shared. A null Value stays null.
            return new AppliedTrait(Name, Value?.ToArray());
        }
    }
}
