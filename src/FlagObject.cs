/*
 * Extends Tile2 with a lock flag and carries it through the same dictionary-based save and restore
 * the base uses, handling the flag only after the base has handled its own entries.
 */
using System.Collections.Generic;
using System.Windows;

namespace App
{
    class FlagObject : Tile2
    {
        public bool IsLocked;

        public FlagObject()
            : base()
        {
            
        }
        public FlagObject(string name, Rect bounds, bool isLocked)
            : base(name, bounds)
        {
            this.IsLocked = isLocked;
        }

        public override Dictionary<object, object> SaveState(Dictionary<object, object> state)
        {
            base.SaveState(state);
            // Dictionary.Add throws if the base has already written this key.
            state.Add(StringTable.GetStr(9657), this.IsLocked);
            return state;
        }

        public override void RestoreState(Dictionary<object, object> state)
        {
            base.RestoreState(state);
            // State saved without the lock entry is accepted, and IsLocked then keeps its current
            // value.
            if (state.ContainsKey(StringTable.GetStr(9657)))
            {
                this.IsLocked = (bool)state[StringTable.GetStr(9657)];
            }
        }
    }
}
