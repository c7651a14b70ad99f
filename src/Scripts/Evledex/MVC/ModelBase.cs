using System.Collections;
using UnityEngine;

namespace Evledex.MVC
{
    public abstract class ModelBase<TData> : MonoBehaviour where TData : new()
    {
        protected TData data = new TData();

        ModelEvent onInitialized = new ModelEvent();
        public IViewEvent OnInitialized { get { return onInitialized; } }

        protected abstract IEnumerator Init();

        void Start()
        {
            StartCoroutine(Initialize());
        }

        IEnumerator Initialize()
        {
            yield return Init();
            onInitialized.Call();
        }
    }
}
