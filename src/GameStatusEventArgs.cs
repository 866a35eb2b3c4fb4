/*
 * Carries the kind of game event that occurred; the GameEvent property starts as None, the enum's
 * zero value, until something assigns it.
 */
using System;

namespace lanbevo
{
	public class GameStatusEventArgs : EventArgs
	{
		public enum eGameEvent
		{
			None,
			GameStateChanged,
			UnitPlacedOnTable,
			UnitRemovedFromTable,
			TerrainPlacedOnTable,
			TerrainRemovedFromTable,
			ActiveRoundIncreased,
			ActiveRoundDecreased,
			ZoomChanged,
			ModelRemovedFromTable,
			ModelPlacedOnTheTable,
			DisplayOptionChanged,
			UnitModelComboChanged,
			UnitMovedOnTable
		};

		eGameEvent gameEvent;
		public eGameEvent GameEvent
		{
			get { return gameEvent; }
			set { gameEvent = value; }
		}

	}
}
