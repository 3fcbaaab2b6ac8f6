using System.Collections.Generic;
using System.Windows;

namespace App
{
    class FlagObject : NamedRegion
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

        public override Dictionary<object, object> SerializeState(Dictionary<object, object> state)
        {
            Dictionary<object, object> baseState = base.SerializeState(state);
            state.Add(StringLookup.Get(9657), this.IsFlagged);
            return state;
        }

        public override void DeserializeState(Dictionary<object, object> state)
        {
            base.DeserializeState(state);
            if (state.ContainsKey(StringLookup.Get(9657)))
            {
                this.IsFlagged = (bool)state[StringLookup.Get(9657)];
            }
        }
    }
}
