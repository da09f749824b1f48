using System;

namespace Assets.Scripts.Utilities
{
    /// <summary> An event that fires once; a late subscriber still receives the value already fired. </summary>
    public class OneTimeEvent<T>
    {
        private Action<T> handlers;
        private bool fired;
        private T value;

        public event Action<T> Event
        {
            add
            {
                if (fired) value(this.value);
                else handlers += value;
            }
            remove { handlers -= value; }
        }

        public void Fire(T firedValue)
        {
            if (fired) return;
            fired = true;
            value = firedValue;
            var toCall = handlers;
            handlers = null;
            if (toCall != null) toCall(firedValue);
        }
    }
}
