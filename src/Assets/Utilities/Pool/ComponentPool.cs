using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Utilities.Pool {
    /// <summary>
    /// Reuses objects of one kind. Each new one is made with its own IStorable, through which it
    /// goes back: stored objects are inactive and handed out again, active, by Take.
    /// </summary>
    public sealed class ComponentPool<T> where T : Component {
        private readonly Func<IStorable, T> _create;
        private readonly Stack<T> _stored = new Stack<T> ();

        public ComponentPool (Func<IStorable, T> create) {
            _create = create;
        }

        public T Take () {
            if (_stored.Count == 0) {
                var storable = new Storable (this);
                return storable.Item = _create (storable);
            }

            T item = _stored.Pop ();
            item.gameObject.SetActive (true);
            return item;
        }

        private sealed class Storable : IStorable {
            private readonly ComponentPool<T> _pool;

            public T Item;

            public Storable (ComponentPool<T> pool) {
                _pool = pool;
            }

            public void Store () {
                Item.gameObject.SetActive (false);
                _pool._stored.Push (Item);
            }
        }
    }
}
