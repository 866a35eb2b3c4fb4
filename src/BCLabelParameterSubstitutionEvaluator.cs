using System;
using System.Text.RegularExpressions;

namespace lanbevo
{
    // class that handles label subtitutions with values and paramaters in a string - labels in curly brackets in a string are replaced with the specific labels value of
    //  paramter's value
    public class BCLabelParameterSubstitutionEvaluator
    {
        BcGame game;
        bool lastLinkValid;

        // constructor taking a game that provides the values for the labels
        public BCLabelParameterSubstitutionEvaluator(BcGame value)
        {
            game = value;
        }

        // replace any labels in curly braces  in the string
        static public string Replace(string text, BcGame game)
        {
            if (game == null || text == null)
                return text;

            BCLabelParameterSubstitutionEvaluator evaluator = new BCLabelParameterSubstitutionEvaluator(game);
            MatchEvaluator me = new MatchEvaluator(evaluator.ReplaceCC);
            // Matches the shortest run from "{" to the next "}", so "{a}{b}" gives two matches;
            // braces are not nested.
            return Regex.Replace(text, @"\{[^\}]*\}", me);
        }

        // call back function used by regEx replace to find the text that is to be replaced and to return the new text to place in the string
        public string ReplaceCC(Match m)
        {
            // An empty "{}" is left in the text unchanged.
            if (m.Value.Length <= 2)
                return m.Value;
            else
            {

                // Braces are stripped and the name is lower cased and trimmed, so "{ Round }"
                // looks up "round".
                string tag =  m.Value.Substring(1, m.Value.Length - 2).ToLowerInvariant().Trim();                
                return game.LabelSubstitutionText(tag);
            }
        }
    }
}
