/*
 * Holds one recorded tabletop battle: a shared table and terrain layout, two armies, and a list of
 * per-round game states. Index 0 is the terrain round, index 1 is deployment, and each later turn
 * takes two rounds, one per army. ActiveRound drives navigation: moving past the end of the list
 * clones the previous state forward, the battle logs are refreshed around the switch, and the
 * selected unit is carried across. Placement, removal, locking and reset calls act on the active
 * state and raise GameStatus events for listeners. The game is written to and read from an XML
 * document, and each save raises a revision number.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace lanbevo
{
    /// <summary>
    /// Implements ICloneable with a deep copy. Property edits go through the inherited
    /// NotifyPropertyChanged, while round, placement and log changes go through the GameStatus
    /// event.
    /// </summary>
    public class BcGame : BcNotifyable, ICloneable
    {
        /// <summary>
        /// Round indices: 0 is terrain and 1 is deployment. From FIRST_TURN each turn spans
        /// ROUNDS_PER_TURN rounds, so round 2 is turn 1 for the first army and round 3 is turn 1
        /// for the second.
        /// </summary>
        public const int TERRAIN_ROUND = 0;
        public const int DEPLOYMENT_ROUND = 1;
        public const int FIRST_TURN = 2;
        public const int ROUNDS_PER_TURN = 2;
        

        /// <summary>
        /// These keys must match a template exactly in LabelSubstitutionText; plocation is also the
        /// name of the location element in the saved XML.
        /// </summary>
        private const string parmya = "armya";
        private const string parmyb = "armyb";
        private const string pturn = "turn";
        private const string pactivearmy = "activearmy";
        private const string plocation = "location";
        private const string pdate = "date";
        private const string pturntitle = "turntitle";

        /// <summary>
        /// Identity written to the saved file. UpdateRevision replaces it on the first save, or
        /// whenever the revision restarts.
        /// </summary>
        private Guid guid;
        /// <summary>
        /// Save counter. 0 means never saved or cleared, and each save raises it by one.
        /// </summary>
        private int revision;
        private BcTable table;
        /// <summary>
        /// One terrain list for the whole game, not one per round, so terrain placed or removed
        /// affects every round.
        /// </summary>
        private BcComponentStateList terrain;
        private BcArmy armyA;
        private BcArmy armyB;
        /// <summary>
        /// One state per recorded round, indexed by round number. The list may be shorter than
        /// NumRounds; copyStateIfRequired appends new entries.
        /// </summary>
        private List<BcGameState> gameStates;
        /// <summary>
        /// Last item passed to SelectGameItem. GetSelectedGameItem falls back to it when neither
        /// the active state nor the terrain reports a selection.
        /// </summary>
        private BcState selectedStateStore = null;
        /// <summary>
        /// When set, copying a round forward locks the round that was copied from.
        /// </summary>
        private bool autoLock;
        private bool wheelMovesEnabled = true;
        private bool displayWheelMoves = false;
        private string title;
        private string location;
        private string scenario;
        private DateTime datePlayed;
        private int numTurns;
        /// <summary>
        /// Index into gameStates of the round being shown. It is -1 only until the constructor
        /// selects the terrain round.
        /// </summary>
        private int activeRound;
        private BCIPRights ipRights;
        /// <summary>
        /// Messages collected through AddErrorFound, each kept once.
        /// </summary>
        private List<string> errorsFound;
        private bool isDirty;
        /// <summary>
        /// The unit itself, not its per-round state, recorded before a round change so that its
        /// state can be found again in the new round.
        /// </summary>
        private BcUnit lastSelectedUnit;

        public BCIPRights IpRights
        {
            get => ipRights;
            set { ipRights = value; NotifyPropertyChanged(); }
        }

        public BcTable Table => table;

        public BcComponentStateList Terrain => terrain;

        public BcArmy ArmyA => armyA;

        public BcArmy ArmyB => armyB;

        public Guid CGuid => guid;

        public int Revision => revision;

        public List<string> ErrorsFound => errorsFound;

        public BcGameState ActiveState
        {
            get
            {
                // A round without a stored state throws instead of returning null. The ActiveRound
                // setter fills gameStates up to the active round through copyStateIfRequired.
                if (activeRound >= gameStates.Count)
                {
                    throw new Exception("Missing state for round: " + activeRound);
                }
                return gameStates[activeRound];
            }
        }

        public BcGameState PreviousActiveState
        {
            get
            {
                if (activeRound >= gameStates.Count)
                {
                    throw new Exception("Missing state for round: " + activeRound);
                }
                else if (activeRound <= 0)
                {
                    // The terrain round has no predecessor, so callers such as ResetSelectedUnit
                    // and RefreshLog receive null there.
                    return null;
                }
                return gameStates[activeRound - 1];
            }
        }

        public BcGameState GetState(int index)
        {
            if (index >= gameStates.Count)
            {
                throw new Exception("Missing state for round: " + index);
            }
            return gameStates[index];
        }

        public int NumTurns
        {
            get => numTurns;
            set
            {
                // Example: 6 turns give 6*2+2 = 14 rounds, numbered 0 to 13.
                if (value < 1)
                {
                    throw new ArgumentException("Turns must be greater than zero");
                }

                numTurns = value;
                IsDirty = true;

                // Shrinking the game clamps the active round to the new last round: with 3 turns
                // there are 8 rounds, so activeRound 10 becomes 7. The field is written directly,
                // so no events fire, and states beyond the new range stay in gameStates.
                if (activeRound >= NumRounds)
                {
                    activeRound = NumRounds - 1;
                }
            }
        }

        /// <summary>
        /// Number of rounds defined by the turns
        /// </summary>
        public int NumRounds => (numTurns * ROUNDS_PER_TURN + FIRST_TURN);

        /// <summary>
        /// Actual number of rounds defined
        /// (could be NumRounds -1 if there's a next round after this one)
        /// </summary>
        public int NumActualRounds => gameStates.Count;

        public int NumDefinedRounds
        {
            get
            {
                // Counts the stored states plus one pending next round, capped at NumRounds - 1.
                // With 14 rounds, 5 stored states give 6, while 13 stay 13 and 14 stay 14.
                var rv = gameStates.Count;
                if (rv < (NumRounds - 1))
                {
                    rv++;
                }
                return rv;
            }
        }

        /// <summary>
        /// True on the last stored state or beyond it; with 4 states that is activeRound 3 or more.
        /// </summary>
        public bool IsLastDefinedRound => activeRound >= gameStates.Count - 1;

        public int ActiveRound
        {
            get => activeRound;
            set
            {
                // Out-of-range values and the current round are ignored without error, so the
                // setter never creates a state past NumRounds - 1.
                if ((value >= 0) && (value < NumRounds) && (value != activeRound))
                {
                    var theEvent = (value > activeRound) ? GameStatusEventArgs.eGameEvent.ActiveRoundIncreased : GameStatusEventArgs.eGameEvent.ActiveRoundDecreased;

                    //On round picture change is there a selected round and can i track it
                    //Need to do this before ActiveRound is changed
                    if ((activeRound >= BcGame.DEPLOYMENT_ROUND) && (value >= BcGame.DEPLOYMENT_ROUND))
                    {
                        recordSelectedItem();
                    }
                    else
                    {
                        // Switching into or out of the terrain round drops the remembered unit, so
                        // nothing is reselected afterwards.
                        clearSelectedItem();
                    }

                    // Refreshes the log of the round being left while activeRound still points at
                    // it. RecordActiveGameState skips the terrain round.
                    RecordActiveGameState();


                    activeRound = value;

                    // Appends states up to the new round when it lies beyond the list, so the
                    // ActiveState reads below do not throw.
                    copyStateIfRequired();

                    // A round that already has a successor but an empty text log has its log
                    // regenerated on arrival; the newest stored round is left as it is.
                    if ((activeRound < (gameStates.Count - 1)) &&
                        (activeRound >= BcGame.DEPLOYMENT_ROUND) &&
                        String.IsNullOrEmpty(ActiveState.TextLog))
                    {
                        RecordActiveGameState();
                    }

                    // The round event is raised before the old selection is restored, so the
                    // reselection notification follows it.
                    RaiseGameStatusEvent(theEvent);

                    if (activeRound >= BcGame.DEPLOYMENT_ROUND)
                    {
                        // Selects, as a reselection, whatever GetStateWithUnit finds for the
                        // remembered unit in the new round's state.
                        reselectOldSelection();
                    }
                }
            }
        }

        public string Title { get => title; set => title = value; }

        public string GameTitle
        {
            get
            {
                // An explicit title wins; otherwise the army names are joined, for example "Red
                // vs. Blue".
                if (title != null)
                {
                    return title;
                }
                return armyA.Name + " vs. " + armyB.Name;
            }
        }

        public bool AutoLock
        {
            get => autoLock;
            set => autoLock = value;
        }

        public bool WheelMovesEnabled { get => wheelMovesEnabled; set => wheelMovesEnabled = value; }

        public bool DisplayWheelMoves { get => displayWheelMoves; set => displayWheelMoves = value; }

        public string Location { get => location; set { location = value; NotifyPropertyChanged("Location"); } }

        public string Scenario { get => scenario; set { scenario = value; NotifyPropertyChanged("Scenario"); } }

        public DateTime DatePlayed
        {
            get => datePlayed;
            set
            {
                // new DateTime() is DateTime.MinValue, so this rejects only the unset default
                // value.
                if (value.CompareTo(new DateTime()) <= 0)
                {
                    throw new ArgumentException("Date must be valid");
                }
                datePlayed = value;
            }
        }

        public string FileName
        {
            get;
            set;
        }

        public bool IsDirty
        {
            get => isDirty;
            set => isDirty = value;
        }

        public bool HasText
        {
            get
            {
                // Returns true as soon as any round state reports text.
                foreach (var state in gameStates)
                {
                    if (state.HasText)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool IsActiveRoundAClone => (ActiveState != null) && ActiveState.IsClone;

        public bool HasFileName => (FileName != null) && (FileName.Length > 0);

        public BcState SelectedStateStore
        {
            get => selectedStateStore;
            set => selectedStateStore = value;
        }

        /// <summary>
        /// Returns armyA only when it exists and holds the first turn; otherwise armyB.
        /// </summary>
        public BcArmy FirstTurn => ((armyA != null) && armyA.FirstTurn) ? armyA : armyB;

        public void SetFirstTurn(BcArmy a, bool v)
        {
            if (a != null)
            {
                // Keeps the flag exclusive: giving one army the first turn takes it from the
                // other. If the army passed is neither armyA nor armyB, nothing changes, but the
                // notification still fires.
                if (a == armyA)
                {
                    armyA.SetFirstTurn(v);
                    armyB.SetFirstTurn(!v);
                }
                else if (a == armyB)
                {
                    armyB.SetFirstTurn(v);
                    armyA.SetFirstTurn(!v);
                }
                NotifyPropertyChanged();
            }
        }

        public void SetPlayingFrom(BcArmy a, BcTable.ePlayingFrom v)
        {
            if (a != null)
            {
                // Puts the other army on the opposite edge. North for one sends the other South,
                // and any other value sends the other army North.
                if (a == armyA)
                {
                    armyA.SetPlayingFrom(v);
                    armyB.SetPlayingFrom((v == BcTable.ePlayingFrom.North) ? BcTable.ePlayingFrom.South : BcTable.ePlayingFrom.North);
                }
                else if (a == armyB)
                {
                    armyB.SetPlayingFrom(v);
                    armyA.SetPlayingFrom((v == BcTable.ePlayingFrom.North) ? BcTable.ePlayingFrom.South : BcTable.ePlayingFrom.North);
                }
                NotifyPropertyChanged();
            }
        }

        public bool SaveTextReport(string text)
        {
            // Passes the current text by ref so SaveStateText can normalise it. The result is
            // written back even when nothing changed.
            var currText = ActiveState.TextReport;

            var result = SaveStateText(text, ref currText);
            ActiveState.TextReport = currText;
            return result;
        }

        public bool SaveTextNotes(string text)
        {
            // Same pattern as SaveTextReport, applied to the notes text.
            var currText = ActiveState.TextNotes;

            var result = SaveStateText(text, ref currText);
            ActiveState.TextNotes = currText;
            return result;
        }

        public bool SaveTextLog(string text)
        {
            // Same pattern as SaveTextReport, applied to the log text.
            var currText = ActiveState.TextLog;

            var result = SaveStateText(text, ref currText);
            ActiveState.TextLog = currText;
            return result;
        }

        private bool SaveStateText(string text, ref string stateText)
        {
            // Null and empty count as equal, so clearing an already empty field is not a change.
            // For example, old null and new "" returns false, while old "a" and new "" stores
            // null, marks the game dirty and returns true.
            var oldText = stateText;
            if (oldText == null)
            {
                oldText = "";
            }

            if (text == null)
            {
                text = "";
            }

            // string.CompareTo uses a culture-sensitive comparison, so texts that compare equal
            // under the current culture count as unchanged.
            if (text.CompareTo(oldText) != 0)
            {
                if (text.Length > 0)
                {
                    stateText = text;
                }
                else
                {
                    stateText = null;
                }
                IsDirty = true;
                return true;
            }
            return false;
        }

        public event EventHandler<GameStatusEventArgs> GameStatus;
        protected virtual void OnGameStatus(GameStatusEventArgs e)
        {
            if (GameStatus != null)
            {
                GameStatus(this, e);
            }
        }

        public void RaiseGameStatusEvent(GameStatusEventArgs.eGameEvent ev)
        {
            // Placing, removing or moving a unit first rebuilds the active round's log. RefreshLog
            // raises its own ActiveRoundDecreased event when the log changed, so listeners can
            // receive that event before the requested one.
            switch (ev)
            {
                case GameStatusEventArgs.eGameEvent.UnitPlacedOnTable:
                case GameStatusEventArgs.eGameEvent.UnitRemovedFromTable:
                case GameStatusEventArgs.eGameEvent.UnitMovedOnTable:
                    RefreshLog();
                    break;
            }

            var eventArgs = new GameStatusEventArgs() { GameEvent = ev };
            OnGameStatus(eventArgs);
        }

        /// <summary>
        /// Create a new game
        /// </summary>
        public BcGame()
        {
            // -1 makes the ActiveRound assignment below differ from the current value; the setter
            // does nothing without that difference.
            activeRound = -1;   //nothing selected
            isDirty = true;
            numTurns = 6;
            datePlayed = DateTime.Today;
            table = new BcTable();
            terrain = new BcComponentStateList("terrain");
            armyA = new BcArmy(this, 0);
            armyB = new BcArmy(this, 1);
            gameStates = new List<BcGameState>();
            // In the setter no log is recorded, because the round is below deployment, and
            // copyStateIfRequired creates the terrain state, leaving one entry in gameStates.
            ActiveRound = BcGame.TERRAIN_ROUND;   //creates first game state
            ipRights = new BCIPRights();
            errorsFound = new List<string>();
        }

        /// <summary>
        /// IClonable, perform a deep copy of the game state
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // Builds a fresh game and overwrites its fields directly, so the ActiveRound setter,
            // with its state creation and events, is bypassed.
            var rv = new BcGame();
            rv.revision = revision;
            rv.guid = guid;
            rv.FileName = FileName;
            rv.activeRound = activeRound;
            rv.isDirty = isDirty;
            rv.numTurns = numTurns;
            rv.datePlayed = datePlayed;
            rv.location = location;
            rv.scenario = scenario;
            rv.title = title;
            rv.ipRights = (BCIPRights)ipRights.Clone();
            rv.table = (BcTable)table.Clone();
            rv.terrain = terrain.Clone();
            rv.armyA = (BcArmy)armyA.Clone();
            rv.armyB = (BcArmy)armyB.Clone();
            // Drops the terrain state made by the new game's constructor before copying every
            // state in order.
            rv.gameStates.Clear();
            foreach (var gameState in gameStates)
            {
                rv.gameStates.Add((BcGameState)gameState.Clone());
            }
            // Points the copied terrain, armies and states at the new game, so later calls through
            // them act on the copy.
            rv.updateGamePointers();
            foreach (var error in errorsFound)
            {
                rv.errorsFound.Add(error);
            }
            return rv;
        }

        /// <summary>
        /// Copy Terrain and table to another game
        /// </summary>
        /// <param name="rhs"></param>
        public void CopyTerrain(ref BcGame rhs)
        {
            // Takes copies of the other game's table and terrain and points the copied terrain at
            // this game. The ref parameter itself is not reassigned.
            table = (BcTable)rhs.table.Clone();
            terrain = rhs.terrain.Clone();
            terrain.Game = this;
        }

        /// <summary>
        /// Ensure any game pointers within clone are correct
        /// </summary>
        private void updateGamePointers()
        {
            terrain.Game = this;
            armyA.Game = this;
            armyB.Game = this;
            foreach (var gs in gameStates)
            {
                gs.Game = this;
            }
        }

        /// <summary>
        /// Perform validity checks 
        /// </summary>
        public void ValidityCheck()
        {
            // Runs the checks of the table, both armies, the terrain and every round state, in
            // that order.
            table.ValidityCheck();
            armyA.ValidityCheck();
            armyB.ValidityCheck();
            terrain.ValidityCheck();
            foreach (var state in gameStates)
            {
                state.ValidityCheck();
            }
        }

        /// <summary>
        /// Record that an error was found
        /// </summary>
        /// <param name="value"></param>
        public void AddErrorFound(string value)
        {
            // A linear scan keeps each message once, so repeated checks add no duplicates.
            foreach (var cerror in errorsFound)
            {
                if (cerror == value)
                {
                    return;
                }
            }
            errorsFound.Add(value);
        }

        /// <summary>
        /// Get the round title
        /// </summary>
        /// <param name="n"></param>
        /// <returns></returns>
        public string RoundTitle(int n, bool addDash)
        {
            // Rounds 0 and below are "Terrain" and round 1 is "Deployment". Later rounds name the
            // turn and its army: round 5 gives turn 2, player turn 1, so "Turn 2 - " followed by
            // the name of the army without the first turn.
            if (n <= BcGame.TERRAIN_ROUND)
            {
                return "Terrain";
            }
            else if (n == BcGame.DEPLOYMENT_ROUND)
            {
                return "Deployment";
            }
            int t;
            int pt;
            TurnFromRound(n, out t, out pt);
            var a = ArmyFromPlayerTurn(pt);
            if (addDash)
            {
                return "Turn " + t + " - " + a.Name;
            }
            return "Turn " + t + " " + a.Name;
        }

        /// <summary>
        /// Return a name for export of files from this game round
        /// </summary>
        /// <returns></returns>
        public string getExportBaseName()
        {
            // Joins the file name without its extension and the undashed round title before
            // cleaning. For example, "battle.xml" in round 2 gives "battle_Turn 1 " followed by
            // the first army's name.
            var gameName = Path.GetFileNameWithoutExtension(FileName);
            var txt = gameName + "_" + RoundTitle(ActiveRound, false);
            txt = BcCommonUtils.CleanPathString(txt);
            return txt;
        }

        /// <summary>
        /// Return substitution text for battle log
        /// </summary>
        /// <param name="template"></param>
        /// <returns></returns>
        public string LabelSubstitutionText(string template)
        {
            // Returns "XXXX" for a template that matches no key, and also when the matched value,
            // such as an army name, is null.
            string rv = null;
            if (String.Compare(parmya, template) == 0)
            {
                rv = armyA.Name;
            }
            else if (String.Compare(parmyb, template) == 0)
            {
                rv = armyB.Name;
            }
            else if (String.Compare(pturn, template) == 0)
            {
                int t;
                int pt;
                // At round 0 this yields turn 0 and at round 1 turn 1, because integer division
                // truncates toward zero.
                TurnFromRound(activeRound, out t, out pt);
                rv = t.ToString();
            }
            else if (String.Compare(pturntitle, template) == 0)
            {
                rv = RoundTitle(activeRound, true);
            }
            else if (String.Compare(pactivearmy, template) == 0)
            {
                if (activeRound <= BcGame.TERRAIN_ROUND)
                {
                    rv = "Terrain";
                }
                else if (activeRound == BcGame.DEPLOYMENT_ROUND)
                {
                    rv = "Deployment";
                }
                else
                {
                    int t;
                    int pt;
                    TurnFromRound(activeRound, out t, out pt);
                    var army = ArmyFromPlayerTurn(pt);
                    rv = army.Name;
                }
            }
            else if (String.Compare(plocation, template) == 0)
            {
                // A null location is replaced by the literal word "Location".
                rv = location ?? "Location";
            }
            else if (String.Compare(pdate, template) == 0)
            {
                try
                {
                    // "D" is the long date pattern of the current culture.
                    rv = datePlayed.ToString("D");
                }
                catch
                {
                    rv = "Invalid date";
                }
            }

            return rv ?? "XXXX";
        }

        /// <summary>
        /// Convert player turn to Army
        /// </summary>
        /// <param name="pt"></param>
        /// <returns></returns>
        public BcArmy ArmyFromPlayerTurn(int pt)
        {
            // Player turn 0 is the army holding the first turn and 1 is the other. Any other
            // value, such as the -1 that TurnFromRound gives for round 1, yields armyB.
            if (((pt == 0) && (armyA.FirstTurn)) ||
               ((pt == 1) && (!armyA.FirstTurn)))
            {
                return armyA;
            }
            return armyB;
        }

        /// <summary>
        /// Game is taken physically, to gernerate strings etc. round is internal real number (as opposed to t ,pt)
        /// </summary>
        /// <param name="r"></param>
        /// <param name="t"></param>
        /// <param name="pt"></param>
        public static void TurnFromRound(int r, out int t, out int pt)
        {
            // Round 2 gives t 1, pt 0; round 3 gives t 1, pt 1; round 6 gives t 3, pt 0. Below
            // round 2, round 1 gives t 1, pt -1 and round 0 gives t 0, pt 0, since C# division and
            // remainder truncate toward zero.
            t = (r - BcGame.FIRST_TURN) / BcGame.ROUNDS_PER_TURN + 1;
            pt = (r - BcGame.FIRST_TURN) % BcGame.ROUNDS_PER_TURN;
        }

        /// <summary>
        /// return array index 
        /// </summary>
        /// <param name="r"></param>
        /// <returns></returns>
        public int ArmyFromRound(int r)
        {
            // Makes the same choice as ArmyFromPlayerTurn but returns 0 for armyA and 1 for armyB.
            // Round 1 (pt -1) gives 1, and round 0 gives 0 only when armyA holds the first turn.
            int t;
            int pt;
            TurnFromRound(r, out t, out pt);
            if (((pt == 0) && (armyA.FirstTurn)) ||
                ((pt == 1) && (!armyA.FirstTurn)))
            {
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// Remove from the table
        /// </summary>
        /// <param name="item"></param>
        public bool RemoveFromTable(BcState item)
        {
            //Do nothing if the eason why its not on the table is a location in the box
            if ((item == null) || item.IsInBox)
            {
                return false;
            }

            //Do nothing if this itm is locked
            if (ActiveState.IsLocked)
            {
                return false;
            }

            item.IsOnTable = false;
            IsDirty = true;

            // Components leave their own list: terrain leaves the game-wide terrain, counters
            // leave the active round only. Either kind raises TerrainRemovedFromTable and clears
            // the selection.
            if (item is BcComponentState cmp)
            {
                if (cmp.Type == BcComponent.eType.Terrain)                {
                    Terrain.RemoveFromTable(cmp);
                }
                else if (cmp.Type == BcComponent.eType.Counter)
                {
                    ActiveState.Counters.RemoveFromTable(cmp);
                }
                RaiseGameStatusEvent(GameStatusEventArgs.eGameEvent.TerrainRemovedFromTable);
                SelectGameItem(null); //Deselct
                // Clearing IsClone marks the round as edited rather than an untouched copy of the
                // previous one.
                ActiveState.IsClone = false;
            }
            else
            {
                // Removing a unit only clears IsOnTable; the event makes RaiseGameStatusEvent
                // refresh the log.
                RaiseGameStatusEvent(GameStatusEventArgs.eGameEvent.UnitRemovedFromTable);
                ActiveState.IsClone = false;
            }
            return true;
        }

        /// <summary>
        /// Place on table
        /// </summary>
        public bool PlaceOnTable(BcState item, bool useCoords, double x, double y)
        {
            // Returns false for null, already placed or locked input. Past those checks the game
            // is marked dirty even if the placement itself then fails.
            var rv = false;

            //Do nothing if we dont have an item to place,  OR the eason why its not on the table is a location elsewhere
            if ((item == null) || item.IsOnTable)
            {
                return rv;
            }

            //Do nothing if this itm is locked
            if (ActiveState.IsLocked)
            {
                return false;
            }

            IsDirty = true;
            // Units go to the active state, either at the given coordinates or where
            // ActiveState.PlaceOnTable puts them. The event, and with it the log refresh, fires
            // only on success.
            if (item is BcUnitState unit)
            {
                if (useCoords)
                {
                    rv = ActiveState.PlaceOnTable(unit, x, y);
                }
                else
                {
                    rv = ActiveState.PlaceOnTable(unit);
                }

                if (rv)
                {
                    RaiseGameStatusEvent(GameStatusEventArgs.eGameEvent.UnitPlacedOnTable);
                }
            }
            else if (item is BcComponentState cmp)
            {
                // Components are placed only with coordinates; without them the method returns
                // false.
                if (useCoords)
                {
                    var randomRotate = cmp.Component.IsRandomRotate;
                    if (cmp.Type == BcComponent.eType.Terrain)
                    {
                        // fix for randomly placed terrain overlapping an old deployed the background
                        if (cmp.IsBackground)
                        {
                            // A background piece is stretched to the full table size, centred and
                            // not rotated. Any background already on the table is removed first,
                            // so the new one replaces it.
                            randomRotate = false;
                            cmp.SetDimension(table.WidthInternal, table.LengthInternal);
                            table.CenterOfTable(out x, out y);
                            //remove from the table if already there
                            RemoveFromTable(Terrain.GetBackgroundGameItem());
                        }
                        // Terrain goes into the game-wide list and, unlike counters, leaves the
                        // active round's IsClone flag unchanged.
                        rv = Terrain.PlaceOnTable(cmp, x, y, randomRotate);
                    }
                    else if (cmp.Type == BcComponent.eType.Counter)
                    {
                        rv = ActiveState.Counters.PlaceOnTable(cmp, x, y, randomRotate);
                        ActiveState.IsClone = false;
                    }

                    if (rv)
                    {
                        RaiseGameStatusEvent(GameStatusEventArgs.eGameEvent.TerrainPlacedOnTable);
                    }
                }
            }
            return rv;
        }

        /// <summary>
        /// Take the terrain background off the table if present
        /// </summary>
        public void ResetTerrainBackground()
        {
            // Goes through RemoveFromTable, so this does nothing when the round is locked or the
            // background is null or in the box.
            RemoveFromTable(Terrain.GetBackgroundGameItem());
        }


        /// <summary>
        /// Select the game item - null deselects
        /// </summary>
        /// <param name="item"></param>
        public void SelectGameItem(BcState item)
        {
            SelectGameItem(item, false);
        }


        /// <summary>
        /// Select the game item - null deselects
        /// </summary>
        /// <param name="item"></param>
        public void SelectGameItem(BcState item, bool isReselection)
        {
            // Stores the item and passes it to both the active state and the terrain, so each
            // marks or clears its own selection. The notification name tells listeners whether
            // this is a reselection after a round change.
            SelectedStateStore = item;
            ActiveState.SelectGameItem(item);
            Terrain.SelectGameItem(item);
            NotifyPropertyChanged(isReselection ? "reselection" : "selection");
        }

        /// <summary>
        /// Return the selected gane item, which may not be in the the state , but might be selected in the game only
        /// </summary>
        /// <returns></returns>
        public BcState GetSelectedGameItem()
        {
            // Precedence: the active state's selection, then the terrain's, then the last stored
            // item.
            var rv = ActiveState.GetSelectedGameItem();
            if (rv == null)
            {
                rv = Terrain.GetSelectedGameItem();
            }
            if (rv == null)
            {
                rv = SelectedStateStore;
            }
            return rv;
        }

        /// <summary>
        /// Record Selected unit
        /// </summary>
        private void recordSelectedItem()
        {
            // Only units are tracked. A selected terrain piece or counter leaves lastSelectedUnit
            // null.
            lastSelectedUnit = null;
            var ssi = GetSelectedGameItem();
            if (ssi != null)
            {
                if (ssi is BcUnitState ussi)
                {
                    lastSelectedUnit = ussi.Unit;
                }
            }
        }

        private void clearSelectedItem()
        {
            lastSelectedUnit = null;
        }

        /// <summary>
        /// RE-select oldselected unit
        /// </summary>
        private void reselectOldSelection()
        {
            var oldselection = ActiveState.GetStateWithUnit(lastSelectedUnit);
            SelectGameItem(oldselection, true);
        }

        /// <summary>
        /// Lock everthing including previous
        /// </summary>
        /// <returns></returns>
        public bool LockActiveRound(bool value)
        {
            // Returns false without changes when the round has no state or already has the
            // requested lock value.
            if ((activeRound >= gameStates.Count) ||
                (gameStates[activeRound].IsLocked == value))
            {
                return false;
            }

            // The selection is cleared before any lock changes.
            SelectGameItem(null);

            if (value)
            {
                //lock the active round and all the preceding ones
                for (int i = 0; i <= activeRound; i++)
                {
                    gameStates[i].IsLocked = true;
                }
            }
            else
            {
                //unlock all the remaining rounds
                for (int i = activeRound; i <= (gameStates.Count - 1); i++)
                {
                    gameStates[i].IsLocked = false;
                }
            }
            RaiseGameStatusEvent(GameStatusEventArgs.eGameEvent.GameStateChanged);
            return true;
        }

        /// <summary>
        /// Reset to the state from last time
        /// If andlater is true then also clear all states after this one
        /// </summary>
        public void ResetActiveRound(bool andLater)
        {
            // The game is marked dirty and the selection cleared even when the check below returns
            // without resetting anything.
            IsDirty = true;
            var cleared = 1;

            SelectGameItem(null);

            if ((activeRound >= gameStates.Count) || ActiveState.IsLocked)
            {
                return;
            }

            if (andLater)
            {
                if (activeRound < (gameStates.Count - 1))
                {
                    // Removes every state after the active one. For example, activeRound 3 with 7
                    // states removes 3 states, indices 4 to 6.
                    cleared = gameStates.Count - activeRound - 1;
                    gameStates.RemoveRange(activeRound + 1, cleared);
                }
            }

            if (activeRound == BcGame.TERRAIN_ROUND)
            {
                // The terrain round has no predecessor, so it restarts as an empty state.
                gameStates[activeRound] = new BcGameState(this);
            }
            else
            {
                //Reset to last time
                var newState = (BcGameState)gameStates[activeRound - 1].Clone();
                // The active round becomes a copy of the previous round with its text cleared and
                // its lock removed, even when the previous round is locked.
                newState.ClearAllText();
                newState.IsLocked = false;
                gameStates[activeRound] = newState;
            }

            // ActiveRoundDecreased is raised after a reset as well as after real round changes.
            RaiseGameStatusEvent(GameStatusEventArgs.eGameEvent.ActiveRoundDecreased);
        }

        /// <summary>
        /// Reset to the unit to how it was in the previous state
        /// </summary>
        /// <param name="unit"></param>
        public bool ResetSelectedUnit(BcUnitState unit)
        {
            // The active state restores the unit from the previous round's state, which is null in
            // the terrain round.
            if (ActiveState.ResetSelectedUnit(unit, PreviousActiveState))
            {
                IsDirty = true;
                RaiseGameStatusEvent(GameStatusEventArgs.eGameEvent.ActiveRoundDecreased);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reform a deformed unit
        /// </summary>
        /// <param name="unit"></param>
        /// <returns></returns>
        public bool ReformSelectedUnit(BcUnitState unit)
        {
            if (ActiveState.ReformSelectedUnit(unit))
            {
                IsDirty = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// IF an item has moved, update the log
        /// </summary>
        /// <param name="movedItem"></param>
        public void MoveCompletedSignaled(BcState movedItem)
        {
            // The moved item is not inspected. The unit-moved event makes RaiseGameStatusEvent
            // refresh the log.
            RaiseGameStatusEvent(GameStatusEventArgs.eGameEvent.UnitMovedOnTable);
        }

        /// <summary>
        /// Refresh log and return true if there were changes
        /// </summary>
        public bool RefreshLog()
        {
            return RefreshLog(true);
        }

        /// <summary>
        /// Force log refresh, perhaps after an option change
        /// </summary>
        /// <returns></returns>
        public bool RefreshLog(bool doEvent)
        {
            //Gather the log options which affect the log but otherwise have nothing to do with it.
            //this is to avoid circular dependencies with a more complex object being needed by batchrontool
            var logOptions = new LogOptions();
            // Only the wheel-move flag is passed to the state.
            logOptions.WheelMovesEnabled = WheelMovesEnabled;

            //refresh the log
            var rv = ActiveState.RefreshLog(logOptions, PreviousActiveState, ArmyFromRound(activeRound), RoundTitle(activeRound, true));
            // The state compares itself against the previous round, using the acting army's index
            // and the dashed round title. A changed log raises ActiveRoundDecreased only when
            // doEvent is set.
            if (rv)
            {
                if (doEvent)
                {
                    RaiseGameStatusEvent(GameStatusEventArgs.eGameEvent.ActiveRoundDecreased);
                }
            }
            return rv;
        }

        /// <summary>
        /// Call after opening a game to setup required componts states
        /// </summary>
        public void UpdateStates()
        {
            // Updates the terrain first, then each round state in order.
            terrain.UpdateStates();
            foreach (var state in gameStates)
            {
                state.UpdateStates();
            }
        }

        /// <summary>
        /// Give the armies a title if required and update the states if anything changed
        /// </summary>
        public void UntitledIfRequired()
        {
            // Both armies are checked before the test, so each gets a title if it needs one.
            // States are rebuilt only if either army changed.
            var changed_a = ArmyA.UntitledIfRequired();
            var changed_b = ArmyB.UntitledIfRequired();
            if (changed_a || changed_b)
            {
                UpdateStates();
            }
        }

        /// <summary>
        /// Get unqiue names of SHP from HP files
        /// </summary>
        public void GetSpecialModelNames(ref List<string> specialNames)
        {
            // Both armies append into the caller's list, which is then sorted in place.
            ArmyA.GetSpecialModelNames(ref specialNames);
            ArmyB.GetSpecialModelNames(ref specialNames);
            specialNames.Sort();
        }

        /// <summary>
        /// Add the XML required to the game list
        /// </summary>
        /// <param name="el_parent"></param>
        public void AddIPRightsAsHTML(XElement el_parent)
        {
            // Collects rights strings from the game itself, then from every component used by the
            // terrain or any round state.
            var actualRights = new List<string>();
            ipRights.AddHTMLRights(ref actualRights);

            //Add as required Terrain and States
            var ids = new Dictionary<Guid, int>();
            // The dictionary keys hold each component id once, however many rounds use it.
            terrain.AddComponentIDs(ref ids);
            foreach (var state in gameStates)
            {
                state.AddComponentIDs(ref ids);
            }

            //Use IDs to grab the rights from Component manager
            foreach (var spair in ids)
            {
                //Get the component, we no longer care how many times it is used
                var cmp = BcComponentManager.Instance.Retrieve(spair.Key);
                // Components the manager does not return, or that have no rights, are skipped.
                if ((cmp != null) && (cmp.IpRights != null))
                {
                    cmp.IpRights.AddHTMLRights(ref actualRights);
                }
            }

            //Convert to XML and add to collection
            for (int i = 0; i < actualRights.Count; i++)
            {
                // Strings that do not convert to an element are left out of the parent.
                var el_rights = XMLUtil.convertStringToXML(actualRights[i]);
                if (el_rights != null)
                {
                    el_parent.Add(el_rights);
                }
            }

        }

        /// <summary>
        /// Add the default ip rights, may not be required if its somewhere else
        /// </summary>
        public void AddDefaultIPRights()
        {
            ipRights.AddDefaultIPRights();
        }

        #region *** GAME STATES ***

        /// <summary>
        /// Refresh the log of the active game state, from deployment onwards
        /// </summary>
        public void RecordActiveGameState()
        {
            // Rounds before deployment, including the -1 used during construction, have no log to
            // record.
            if (activeRound < BcGame.DEPLOYMENT_ROUND)
            {
                return;
            }
            RefreshLog(false);
        }

        /// <summary>
        /// Copy state is active is beyond the current gamestates
        /// </summary>
        private void copyStateIfRequired()
        {
            //generate state for start of terrain picture if required
            if (activeRound >= gameStates.Count)
            {
                // Creates every missing state from the current end of the list up to activeRound,
                // each from the one before it. With 3 states and activeRound 5, states 3, 4 and 5
                // are appended in turn.
                IsDirty = true;
                var newState = default(BcGameState);
                for (int i = gameStates.Count; i < (activeRound + 1); i++)
                {
                    // Only index 0 starts empty, and this branch runs only when the list is empty.
                    if (i == BcGame.TERRAIN_ROUND)
                    {
                        newState = new BcGameState(this);
                    }
                    else
                    {
                        var prevState = gameStates[i - 1];
                        newState = (BcGameState)prevState.Clone();      //made a copy of the state
                        newState.TrackFromPrev(prevState);              //track the component states in the new state
                        newState.IsClone = true;                        //show it as a copy
                        newState.IsLocked = false;
                        // The copy is advanced one round past its source, and one-turn components
                        // and all text are dropped from it.
                        newState.Round++;
                        newState.DeleteOneTurnComponents();
                        newState.ClearAllText();

                        if (AutoLock)   //lock if requested
                        {
                            // The source round is locked only under AutoLock; the new copy stays
                            // unlocked.
                            prevState.IsLocked = true;
                        }
                    }
                    gameStates.Add(newState);
                }
            }
        }

        #endregion

        #region *** FILE HANDLING ***
        private void Clear()
        {
            // Resets the fields ahead of loading; activeRound 0 and the empty state list are then
            // filled from the file. guid and revision are left for LoadXML to set.
            title = null;
            location = null;
            scenario = null;
            datePlayed = DateTime.Today;
            numTurns = 6;
            activeRound = 0;
            table.Clear();
            armyA.Clear();
            armyB.Clear();
            gameStates = new List<BcGameState>();
            selectedStateStore = null;
            errorsFound.Clear();
        }

        private void UpdateRevision(bool newGuid)
        {
            // A game never saved (revision 0 or below), or one asked for a new identity, restarts
            // at revision 1 with a new guid. Otherwise the revision rises by one and the guid
            // stays: revision 4 saves as 5, and after ClearRevision the next save writes revision
            // 1 with a fresh guid.
            if ((revision <= 0) || newGuid)
            {
                revision = 1;
                newGuid = true;
            }
            else
            {
                revision++;
            }

            if (newGuid)
            {
                guid = Guid.NewGuid();
            }
        }

        /// <summary>
        /// Clear the revision in case the user wants to preserve it, for e.g. testing, but not for normal operation
        /// </summary>
        public void ClearRevision()
        {
            revision = 0;     //no need to save in this case
        }

        #region *** XML ***
        /// <summary>
        /// psgame names the details element and pgame is the value of the purpose attribute; both
        /// are "game".
        /// </summary>
        const string psgame = "game";
        const string pbattchron = "battchron";

        const string pscenario = "scenario";
        const string pactiveround = "activeRound";
        const string pdateplayed = "datePlayed";
        const string pgamestates = "gameStates";
        const string pgamestate = "gameState";
        const string ptitle = "title";
        const string pnumturns = "numTurns";
        const string pcreator = "creator";
        const string pversion = "version";
        const string pmetadata = "metadata";
        const string plink = "link";
        const string pattref = "href";
        const string ptext = "text";
        const string ppurpose = "purpose";
        const string pgame = "game";
        const string pguid = "guid";
        const string prevision = "rev";
        const string parmies = "armies";

        //SAVE
        /// <summary>
        /// Save game details to node
        /// </summary>
        /// <param name="elparent"></param>
        private void SaveXMLGameDetails(XElement elparent)
        {
            //Create node
            var eGame = new XElement(psgame);

            //Add values
            if (title != null)
            {
                // Optional texts are written only when set, so loading gives null for them again.
                // Turn count, active round and date are always written.
                XMLUtil.AddElementValue(eGame, ptitle, title);
            }
            XMLUtil.AddElementValue(eGame, pnumturns, numTurns);
            if (location != null)
            {
                XMLUtil.AddElementValue(eGame, plocation, location);
            }
            if (scenario != null)
            {
                XMLUtil.AddElementValue(eGame, pscenario, scenario);
            }
            XMLUtil.AddElementValue(eGame, pactiveround, activeRound);
            XMLUtil.AddElementValue(eGame, pdateplayed, datePlayed);

            //Only save date/creator data if user has entered someting
            if (!ipRights.IsEmpty)
            {
                ipRights.SaveXML(eGame);
            }

            //Add to parent
            elparent.Add(eGame);
        }

        private void LoadXMLGameDetails(XElement elparent)
        {
            // The game element and its turn count are required. A missing active round reads as
            // 100, which LoadXML later clamps to the last loaded state.
            XElement elGame = XMLUtil.getMandatoryElement(elparent, psgame);
            title = XMLUtil.getElementTextValue(elGame, ptitle);
            // Assigned to the field directly, so the NumTurns setter's check for at least one turn
            // does not run here.
            numTurns = XMLUtil.getMandatoryElementIntValue(elGame, pnumturns);
            location = XMLUtil.getElementTextValue(elGame, plocation);
            scenario = XMLUtil.getElementTextValue(elGame, pscenario);
            activeRound = XMLUtil.getElementIntValue(elGame, pactiveround, 100);
            datePlayed = XMLUtil.getElementDateTimeValue(elGame, pdateplayed);
            ipRights.LoadXML(elGame);
        }

        private void SaveXMLGameStates(XElement elparent)
        {
            //Create node
            var eGameStates = new XElement(pgamestates);

            foreach (var gameState in gameStates)
            {
                // States are written in list order, which is the round order that
                // LoadXMLGameStates reads back.
                gameState.SaveXML(eGameStates);
            }

            elparent.Add(eGameStates);
        }

        private void LoadXMLGameStates(XElement elparent)
        {
            //Load all game states
            BcGameState prev_state = null;
            // Each state is tracked from the one loaded before it, so file order forms the round
            // chain; the first state is tracked from null.
            var elStates = XMLUtil.getMandatoryElement(elparent, pgamestates);
            var states = elStates.Elements(pgamestate);
            foreach (var elstate in states)
            {
                var state = new BcGameState(this);
                state.LoadXML(elstate);
                state.TrackFromPrev(prev_state);
                prev_state = state;
                gameStates.Add(state);
            }
        }

        /// <summary>
        /// Create an XML document
        /// </summary>
        /// <returns></returns>
        private XDocument SaveXML()
        {
            // The revision is raised before the document is built, so the file carries the new
            // revision and guid.
            UpdateRevision(false);

            //Generate the document
            var doc = new XDocument(
                    new XDeclaration("1.0", "UTF-8", "yes"),
                        new XElement(pbattchron,
                            new XAttribute(pcreator, BcPathManager.BCPROGNAME),
                            new XAttribute(pversion, BcPathManager.ProgramVersion()),
                            new XElement(pmetadata,
                                new XElement(plink, new XAttribute(pattref, BcPathManager.BCWEBADDRESS), 
                                new XElement(ptext, BcPathManager.BCPROGNAME + " Home"))),
                            new XAttribute(ppurpose, pgame),
                            new XAttribute(pguid, guid.ToString()),
                            new XAttribute(prevision, revision.ToString())
                    )
            );

            //Add more info
            SaveXMLGameDetails(doc.Root);
            // Sections are appended in this order: game details, table, terrain, armies, then
            // states.
            table.SaveXML(doc.Root);
            Terrain.SaveXML(doc.Root);

            //Add armies
            var eArmies = new XElement(parmies);
            armyA.SaveXML(eArmies);
            armyB.SaveXML(eArmies);
            doc.Root.Add(eArmies);

            //Add states
            SaveXMLGameStates(doc.Root);
            return doc;
        }

        //LOAD
        /// <summary>
        /// Load document
        /// </summary>
        /// <param name="doc"></param>
        private void LoadXML(XDocument doc)
        {
            // The root name, purpose attribute and version are all checked before Clear runs, so a
            // file rejected here leaves this game unchanged.
            if (doc.Root.Name.LocalName != pbattchron)
            {
                throw new XmlException("not a valid Battchron file");
            }

            var purpose = XMLUtil.getMandatoryAttribute(doc.Root, ppurpose);
            if (purpose != pgame)
            {
                throw new XmlException("The file is a " + purpose + " file and not a game file");
            }

            var ver = XMLUtil.getMandatoryAttribute(doc.Root, pversion);
            if (BcPathManager.IsNewVersion(ver))
            {
                throw new XmlException("The game file was created by a newer version than the one you have installed.\nUpgrade to the latest version from http://www.wargame-recorder.example\n\nYour version: " + BcPathManager.ProgramVersion() + "  Game version: " + ver);
            }

            Clear();    //Clear all variables because everything comes from the file

            // A missing revision reads as 0, and a missing guid keeps the current one.
            revision = XMLUtil.getIntegerAttribute(doc.Root, prevision, 0);
            guid = XMLUtil.getGuidAttribute(doc.Root, pguid, guid);

            LoadXMLGameDetails(doc.Root);
            table.LoadXML(doc.Root);
            Terrain.LoadXML(doc.Root, this);
            var eArmies = XMLUtil.getMandatoryElement(doc.Root, parmies);
            armyA.LoadXML(eArmies);
            armyB.LoadXML(eArmies);
            LoadXMLGameStates(doc.Root);

            //Fix some legacy values which will cause us problems
            if (activeRound >= gameStates.Count)
            {
                // An active round past the loaded states is pulled back to the last one; with no
                // states this gives -1.
                activeRound = gameStates.Count - 1;
            }
        }

        /// <summary>
        /// Save as XML file
        /// </summary>
        /// <param name="path"></param>
        public void SaveToFile(string path)
        {
            // FileName and the clean flag change only after the document is written, but SaveXML
            // has already raised the revision by then.
            XDocument doc = SaveXML();
            doc.Save(path);
            FileName = path;
            IsDirty = false;
            BcLogger.Instance.Log(BcLogger.LogEntryType.Info, "Saved: " + path);
        }

        /// <summary>
        /// Load from an xml file
        /// </summary>
        /// <param name="path"></param>
        public void LoadFromFile(string path)
        {
            // FileName is set before parsing; the game is marked clean only after LoadXML returns.
            FileName = path;
            BcLogger.Instance.Log(BcLogger.LogEntryType.Info, "Load game: " + path);
            var doc = XDocument.Load(path);
            LoadXML(doc);
            IsDirty = false;
        }

        #endregion
        #endregion
    }
}
