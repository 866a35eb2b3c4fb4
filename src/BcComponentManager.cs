using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace lanbevo
{
    /// <summary>
    /// The component library singleton: every component file of the user's components folder and
    /// of the components folders next to the program, indexed by guid.
    /// </summary>
    internal class BcComponentManager
    {
        public enum eSortedBy { Name, Theme, Category, Type, Level, Shape, Tags, Width, Length, FillType, Image, FilePath };

        public static BcComponentManager Instance { get { return instance; } }
        private static readonly BcComponentManager instance = new BcComponentManager();

        const string UNCATEGORISED = "Other";

        private Dictionary<Guid, BcComponent> components;

        public string UserComponentsDir
        {
            get { return BcPathManager.Instance.UserComponentsDir; }
        }

        /// <summary>
        /// The themes the components use, sorted, each once whatever its case.
        /// </summary>
        public IEnumerable<string> Themes
        {
            get { return distinctNames(components.Values.Select(c => c.Theme)); }
        }

        /// <summary>
        /// The categories the components use, sorted, each once whatever its case.
        /// </summary>
        public IEnumerable<string> StandardCategories
        {
            get { return distinctNames(components.Values.Select(c => c.Category)); }
        }

        private BcComponentManager()
        {
            components = new Dictionary<Guid, BcComponent>();
        }

        /// <summary>
        /// Reads the library again. The user's folder is read first, so its copy of a component
        /// wins over one with the same guid next to the program. A file that cannot be read is
        /// logged and skipped.
        /// </summary>
        public void LoadComponents()
        {
            components.Clear();
            List<string> dirs = new List<string>();
            dirs.Add(UserComponentsDir);
            foreach (string location in BcPathManager.Instance.AppLocations)
            {
                dirs.Add(Path.Combine(location, BcPathManager.COMPONENTDIR));
            }
            foreach (string dir in dirs)
            {
                if (dir != null && Directory.Exists(dir))
                {
                    foreach (string file in BcPathManager.ListFilesInLocations(dir, true, ".xml", false))
                    {
                        LoadComponentFile(file);
                    }
                }
            }
        }

        private void LoadComponentFile(string path)
        {
            try
            {
                BcComponent component = new BcComponent();
                component.LoadFromFile(path);
                if (components.ContainsKey(component.CGuid))
                {
                    BcLogger.Instance.Log(BcLogger.LogEntryType.Warning, "Component already loaded, file skipped: '" + path + "'");
                    return;
                }
                components.Add(component.CGuid, component);
            }
            catch (Exception exc)
            {
                BcLogger.Instance.Log(BcLogger.LogEntryType.Error, exc, "Error loading component file: '" + path + "'");
            }
        }

        /// <summary>
        /// null when the library has no component with this guid.
        /// </summary>
        public BcComponent Retrieve(Guid id)
        {
            BcComponent component;
            components.TryGetValue(id, out component);
            return component;
        }

        /// <summary>
        /// Adds a component that has been saved.
        /// </summary>
        public void Create(BcComponent component)
        {
            components[component.CGuid] = component;
        }

        public void Update(BcComponent component)
        {
            components[component.CGuid] = component;
        }

        /// <summary>
        /// Removes the component and deletes its file. Returns false, with the reason in the log,
        /// when that fails.
        /// </summary>
        public bool Delete(Guid id)
        {
            try
            {
                BcComponent component = Retrieve(id);
                if (component == null)
                {
                    throw new Exception("Could not find component: " + id.ToString());
                }
                if (component.FilePath != null)
                {
                    File.Delete(component.FilePath);
                }
                components.Remove(id);
                BcLogger.Instance.Log(BcLogger.LogEntryType.Info, "Deleted component: " + component.FilePath);
                return true;
            }
            catch (Exception exc)
            {
                BcLogger.Instance.Log(BcLogger.LogEntryType.Error, exc, "Error deleting component");
                return false;
            }
        }

        /// <summary>
        /// Every component, ascending on the one column; strings ignore case, sizes compare in
        /// inches, ties go by name.
        /// </summary>
        public List<BcComponent> ComponentsSortedBy(eSortedBy sortedBy)
        {
            StringComparer sc = StringComparer.CurrentCultureIgnoreCase;
            IEnumerable<BcComponent> all = components.Values;
            IOrderedEnumerable<BcComponent> sorted;
            switch (sortedBy)
            {
                case eSortedBy.Theme:
                    sorted = all.OrderBy(c => c.Theme ?? "", sc);
                    break;
                case eSortedBy.Category:
                    sorted = all.OrderBy(c => c.Category ?? "", sc);
                    break;
                case eSortedBy.Type:
                    sorted = all.OrderBy(c => c.Type);
                    break;
                case eSortedBy.Level:
                    sorted = all.OrderBy(c => c.Level);
                    break;
                case eSortedBy.Shape:
                    sorted = all.OrderBy(c => c.Shape);
                    break;
                case eSortedBy.Tags:
                    sorted = all.OrderBy(c => c.Tags, sc);
                    break;
                case eSortedBy.Width:
                    sorted = all.OrderBy(c => MeasurmentUnits.ConvertUnits(c.Width, c.MeasurmentUnit, MeasurmentUnits.eMeasurmentUnits.inches));
                    break;
                case eSortedBy.Length:
                    sorted = all.OrderBy(c => MeasurmentUnits.ConvertUnits(c.Length, c.MeasurmentUnit, MeasurmentUnits.eMeasurmentUnits.inches));
                    break;
                case eSortedBy.FillType:
                    sorted = all.OrderBy(c => c.FillType);
                    break;
                case eSortedBy.Image:
                    sorted = all.OrderBy(c => c.Image ?? "", sc);
                    break;
                case eSortedBy.FilePath:
                    sorted = all.OrderBy(c => c.FilePath ?? "", sc);
                    break;
                default:
                    sorted = all.OrderBy(c => c.Name ?? "", sc);
                    break;
            }
            return sorted.ThenBy(c => c.Name ?? "", sc).ToList();
        }

        /// <summary>
        /// The components of one type, by name.
        /// </summary>
        public ObservableCollection<BcComponent> ComponentsByType(BcComponent.eType type)
        {
            return new ObservableCollection<BcComponent>(
                components.Values.Where(c => c.Type == type).OrderBy(c => c.Name ?? "", StringComparer.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// The tree of one type's components: a node per category holding its components (those
        /// with no category under "Other"). When sorted, nodes and components go by name;
        /// otherwise they keep the library's order.
        /// </summary>
        public List<BcComponentCategory> ComponentsByCategory(BcComponentCategory.eGroupBy groupBy, BcComponent.eType type, bool sorted)
        {
            StringComparer sc = StringComparer.CurrentCultureIgnoreCase;
            IEnumerable<BcComponent> ofType = components.Values.Where(c => c.Type == type);
            if (sorted)
            {
                ofType = ofType.OrderBy(c => c.Name ?? "", sc);
            }
            List<BcComponentCategory> nodes = new List<BcComponentCategory>();
            Dictionary<string, BcComponentCategory> byName = new Dictionary<string, BcComponentCategory>(sc);
            foreach (BcComponent c in ofType)
            {
                string key = String.IsNullOrWhiteSpace(c.Category) ? UNCATEGORISED : c.Category.Trim();
                BcComponentCategory node;
                if (!byName.TryGetValue(key, out node))
                {
                    node = new BcComponentCategory(key);
                    byName.Add(key, node);
                    nodes.Add(node);
                }
                node.Components.Add(c);
            }
            if (sorted)
            {
                nodes = nodes.OrderBy(n => n.Name, sc).ToList();
            }
            return nodes;
        }

        private static List<string> distinctNames(IEnumerable<string> names)
        {
            return names.Where(s => !String.IsNullOrWhiteSpace(s))
                .Select(s => s.Trim())
                .Distinct(StringComparer.CurrentCultureIgnoreCase)
                .OrderBy(s => s, StringComparer.CurrentCultureIgnoreCase)
                .ToList();
        }
    }
}
