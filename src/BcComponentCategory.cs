using System.Collections.Generic;

namespace lanbevo
{
    /// <summary>
    /// A node of the terrain and counter trees: a category and the components in it.
    /// </summary>
    public class BcComponentCategory
    {
        public enum eGroupBy { Category };

        private string name;
        private List<BcComponent> components;

        public string Name
        {
            get { return name; }
        }

        public List<BcComponent> Components
        {
            get { return components; }
        }

        public BcComponentCategory(string name)
        {
            this.name = name;
            components = new List<BcComponent>();
        }

        public override string ToString()
        {
            return name;
        }
    }
}
