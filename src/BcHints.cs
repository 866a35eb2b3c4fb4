/*
 * Holds a fixed table of hint texts keyed by eHints, plus a per-hint flag saying whether that hint
 * should still be shown, both in static dictionaries. The static constructor fills both tables
 * before any member is used. Callers check IsShowHint, fetch the text with Hint, and can turn a
 * hint off with SetShowHint(hint, false). ReShowAllHints turns every hint back on.
 */
using System;
using System.Collections.Generic;

namespace lanbevo
{
    public class BcHints
    {
        public enum eHints { None, Welcome_pref_conf, Placed_background_component, Placed_component, Placed_counter, Placed_unit, Placed_text_component, 
            ImportTerrain, NewArmyDef, NewGameDefArmy}
        /// <summary>
        /// Holds an entry for each eHints value except None; lookups of a key with no entry fall
        /// back in Hint.
        /// </summary>
        private static Dictionary<eHints, string> hintStrings;
        /// <summary>
        /// Filled by ReShowAllHints with true for each value except None, because SetShowHint
        /// ignores None.
        /// </summary>
        private static Dictionary<eHints, bool> showHints;
        static BcHints()
        {
            hintStrings = new Dictionary<eHints, string>();
            showHints = new Dictionary<eHints, bool>();
            // Only touches showHints, so it must come after that dictionary is created above; the
            // text assignments below do not depend on it.
            ReShowAllHints();

            hintStrings[eHints.Welcome_pref_conf] = "Welcome_pref_conf";
            hintStrings[eHints.Placed_background_component] = "Background terrain covers the entire table and cannot be selected like other terrain. \n" +
                                                               "To remove it use the menu 'Game->Reset Terrain Background'.";
            hintStrings[eHints.Placed_component] = "The terrain just placed on the table can be moved by dragging and dropping it with the mouse. \n" +
                                        "It can be rotated pressing the Alt key down and then click and dragging with the mouse.";
            hintStrings[eHints.Placed_counter] = "The counter just placed on the table can be moved by dragging and dropping it with the mouse. \n" +
                                        "It can be rotated pressing the Alt key down and then click and dragging with the mouse.";
            hintStrings[eHints.Placed_unit] = "The unit placed on the table can be moved by dragging and dropping it with the mouse. \n" +
                                        "Use the Alt key to rotate it without moving it.\n Use the Ctrl key to move it without rotating it.";
            hintStrings[eHints.Placed_text_component] = "The text of the component just placed on the table can be edited in the property box.";
            hintStrings[eHints.ImportTerrain] = "Select an existing game file and its table settings and terrain components will be imported into this game.";
            hintStrings[eHints.NewArmyDef] = "First edit the colors for this army.\n" +
                                             "Then use the New button to add new units to the army.";
            hintStrings[eHints.NewGameDefArmy] = "This screen defines the basic aspects of the game.\n" +
                                                 "Next, you will need to define each army by using the define or import buttons.";
        }
        public static bool IsShowHint(eHints hint)
        {
            // None is never shown, so callers can pass None to mean that no hint applies.
            if (hint == eHints.None)
                return (false);
            bool r = true;
            // A hint with no flag entry throws KeyNotFoundException, and the catch treats it as
            // shown.
            try
            {
                r = showHints[hint];
            }
            catch
            {
                r = true;
            }
            return (r);
        }
        public static void SetShowHint(eHints hint, bool value)
        {
            if (hint == eHints.None)
                return;
            try
            {
                // The indexer adds the key or replaces its value, so repeated calls for the same
                // hint are harmless.
                showHints[hint] = value;
            }
            catch { }
        }
        public static void ReShowAllHints()
        {
            // Walks every enum value, None included; SetShowHint skips None.
            foreach (eHints h in Enum.GetValues(typeof(eHints)))
            {
                SetShowHint(h, true);
            }
        }
        public static string Hint(eHints hint)
        {
            string s = null;
            // A hint with no text, such as None, throws on lookup and yields "Missing message"
            // instead of null.
            try
            {
                s = hintStrings[hint];
            }
            catch
            {
                s = "Missing message";
            }
            return (s);
        }
    }
}
