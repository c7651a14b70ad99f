using System;

namespace Evledex.MVC
{
    public interface IViewEvent
    {
        void AddListener(Action listener);
        void RemoveListener(Action listener);
    }

    public interface IViewEvent<T>
    {
        void AddListener(Action<T> listener);
        void RemoveListener(Action<T> listener);
    }

    public class ModelEvent : IViewEvent
    {
        Action listeners;

        public void AddListener(Action listener)
        {
            listeners += listener;
        }

        public void RemoveListener(Action listener)
        {
            listeners -= listener;
        }

        public void Call()
        {
            if (listeners != null)
                listeners();
        }
    }

    public class ModelEvent<T> : IViewEvent<T>
    {
        Action<T> listeners;

        public void AddListener(Action<T> listener)
        {
            listeners += listener;
        }

        public void RemoveListener(Action<T> listener)
        {
            listeners -= listener;
        }

        public void Call(T value)
        {
            if (listeners != null)
                listeners(value);
        }
    }
}
