using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace lanbevo
{
    /*
     * CLASS BcComponentStateList
     *
     * the component pieces on the table: the game's terrain, or the counters of one round
     *
     */
    public class BcComponentStateList
    {
        private string name;                    // the XML element name
        private List<BcComponentState> items;
        private BcGame game;

        public IEnumerable<BcComponentState> Items
        {
            get { return items; }
        }

        public BcGame Game
        {
            get { return game; }
            set
            {
                game = value;
                foreach (BcComponentState item in items)
                {
                    item.Game = game;
                }
            }
        }

        public BcComponentStateList(string name)
        {
            this.name = name;
            items = new List<BcComponentState>();
            game = null;
        }

        public BcComponentStateList Clone()
        {
            BcComponentStateList clone = new BcComponentStateList(name);
            clone.game = game;
            foreach (BcComponentState item in items)
            {
                clone.items.Add((BcComponentState)item.Clone());
            }
            return clone;
        }

        public void ValidityCheck()
        {
            foreach (BcComponentState item in items)
            {
                item.ValidityCheck();
            }
        }

        public void UpdateStates()
        {
            foreach (BcComponentState item in items)
            {
                item.UpdateStates();
            }
        }

        /// <summary>
        /// Drops the counters that last one turn only, when the next round is made from this one.
        /// </summary>
        public void DeleteOneTurnComponents()
        {
            items.RemoveAll(item => item.Component.IsOneTurnOnly);
        }

        /// <summary>
        /// Puts the piece at x,y (inches), adding it to the list if it is new. Returns false when it
        /// is already on the table.
        /// </summary>
        public bool PlaceOnTable(BcComponentState item, double x, double y, bool randomRotate)
        {
            if (item == null || item.IsOnTable)
            {
                return false;
            }
            BcPosition p = item.Position;
            p.X = x;
            p.Y = y;
            p.onTable = true;
            if (randomRotate)
            {
                p.RandomAngle();
            }
            if (!items.Contains(item))
            {
                items.Add(item);
            }
            item.Position = p;
            return true;
        }

        /// <summary>
        /// The caller has already put the piece in the box.
        /// </summary>
        public bool RemoveFromTable(BcComponentState item)
        {
            return items.Remove(item);
        }

        //
        // next selection please
        //
        public void SelectGameItem(BcState item)
        {
            foreach (BcComponentState s in items)
            {
                s.IsSelected = (s == item);
            }
        }

        public BcState GetSelectedGameItem()
        {
            foreach (BcComponentState s in items)
            {
                if (s.IsSelected)
                {
                    return s;
                }
            }
            return null;
        }

        public BcState GetBackgroundGameItem()
        {
            foreach (BcComponentState s in items)
            {
                if (s.IsBackground && s.IsOnTable)
                {
                    return s;
                }
            }
            return null;
        }

        public bool IsInList(BcComponentState item)
        {
            return items.Contains(item);
        }

        /// <summary>
        /// Counts the pieces of each component.
        /// </summary>
        public void AddComponentIDs(ref Dictionary<Guid, int> ids)
        {
            foreach (BcComponentState s in items)
            {
                Guid id = s.Component.CGuid;
                int n;
                ids.TryGetValue(id, out n);
                ids[id] = n + 1;
            }
        }

        //
        // to XML
        public void SaveXML(XElement elparent)
        {
            XElement el = new XElement(name, new XAttribute("count", items.Count.ToString()));
            foreach (BcComponentState s in items)
            {
                s.SaveXML(el);
            }
            elparent.Add(el);
        }

        //
        // from XML
        // each piece is linked to the library's component by guid; a piece whose component is
        // not in the library is left out and reported to the game
        public void LoadXML(XElement elparent, BcGame g)
        {
            game = g;
            items = new List<BcComponentState>();
            XElement el = XMLUtil.getElement(elparent, name);
            if (el == null)
            {
                return;
            }
            foreach (XElement elstate in el.Elements("component"))
            {
                Guid id = XMLUtil.parseGuid(XMLUtil.getMandatoryAttribute(elstate, "guid"), elstate.Name.LocalName);
                BcComponent component = BcComponentManager.Instance.Retrieve(id);
                if (component == null)
                {
                    string msg = "Component not found in the library, left out: " + XMLUtil.getStringAttribute(elstate, "name", id.ToString());
                    BcLogger.Instance.Log(BcLogger.LogEntryType.Warning, msg);
                    game.AddErrorFound(msg);
                    continue;
                }
                BcComponentState state = new BcComponentState(component, game);
                state.LoadXML(elstate);
                items.Add(state);
            }
        }
    }
}
