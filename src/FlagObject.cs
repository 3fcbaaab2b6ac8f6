using System.Collections.Generic;
using System.Windows;

namespace App
{
    class FlagObject : Tile2
    {
        public bool IsFlagged;

        public FlagObject()
            : base()
        {
            
        }
        public FlagObject(string name, Rect bounds, bool isFlagged)
            : base(name, bounds)
        {
            this.IsFlagged = isFlagged;
        }

        public override Dictionary<object, object> SaveState(Dictionary<object, object> state)
        {
            Dictionary<object, object> baseState = base.SaveState(state);
            state.Add(StringTable.GetStr(9657), this.IsFlagged);
            return state;
        }

        public override void RestoreState(Dictionary<object, object> state)
        {
            base.RestoreState(state);
            if (state.ContainsKey(StringTable.GetStr(9657)))
            {
                this.IsFlagged = (bool)state[StringTable.GetStr(9657)];
            }
        }
    }
}
