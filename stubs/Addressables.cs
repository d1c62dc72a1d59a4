// Stand-in for Unity Addressables (UnityEngine.AddressableAssets and
// UnityEngine.ResourceManagement.AsyncOperations), written from its callers in src/, not from the
// makers' code. The host fills a catalog (address or label -> assets) with HostRegister; loading a
// scene clears it. LoadAssetAsync / LoadAssetsAsync complete on the next frame (ticked on
// EngineHost.AfterUpdate): Succeeded with the asset(s), or Failed with a default Result for a key
// the catalog lacks or holds nothing of the asked type. Using a released or never-loaded handle
// throws, as it does in Unity.
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed
    }

    internal abstract class LoadOperation
    {
        internal string key;
        internal int startedAtFrame;
        internal bool released;

        internal abstract void Finish(List<object> assets);
    }

    internal class LoadOperation<TObject> : LoadOperation
    {
        internal bool done;
        internal AsyncOperationStatus status = AsyncOperationStatus.None;
        internal TObject result;
        internal Action<AsyncOperationHandle<TObject>> completed;
        // Makes the result from the catalog's assets under the key; false when there is none.
        internal Func<List<object>, (bool, TObject)> resolve;

        internal override void Finish(List<object> assets)
        {
            (bool found, TObject value) = resolve(assets ?? new List<object>());
            if (found)
            {
                status = AsyncOperationStatus.Succeeded;
                result = value;
            }
            else
            {
                status = AsyncOperationStatus.Failed;
                Debug.LogError($"InvalidKeyException: no {typeof(TObject).Name} in the catalog under the key '{key}'");
            }
            done = true;
            Action<AsyncOperationHandle<TObject>> handlers = completed;
            completed = null;
            if (handlers == null)
            {
                return;
            }
            // Each handler runs even if one before it throws, as in Unity (which logs the exception).
            foreach (Action<AsyncOperationHandle<TObject>> handler in handlers.GetInvocationList())
            {
                try
                {
                    handler(new AsyncOperationHandle<TObject>(this));
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    public struct AsyncOperationHandle<TObject>
    {
        private readonly LoadOperation<TObject> op;

        internal AsyncOperationHandle(LoadOperation<TObject> op)
        {
            this.op = op;
        }

        private LoadOperation<TObject> Op
        {
            get
            {
                if (!IsValid())
                {
                    throw new Exception("Attempting to use an invalid operation handle");
                }
                return op;
            }
        }

        public bool IsValid()
        {
            return op != null && !op.released;
        }

        public bool IsDone => Op.done;

        public AsyncOperationStatus Status => Op.status;

        public TObject Result => Op.result;

        public string DebugName => Op.key;

        // A handler added after completion runs at once.
        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add
            {
                if (Op.done)
                {
                    value(this);
                }
                else
                {
                    Op.completed += value;
                }
            }
            remove => Op.completed -= value;
        }

        internal void Release()
        {
            Op.released = true;
        }
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        private static readonly Dictionary<string, List<object>> catalog = new Dictionary<string, List<object>>();
        private static readonly List<LoadOperation> pending = new List<LoadOperation>();
        private static bool hooked;

        // A label may gather several assets: each call adds one more under the key.
        public static void HostRegister(string addressOrLabel, object asset)
        {
            Hook();
            if (!catalog.TryGetValue(addressOrLabel, out List<object> assets))
            {
                assets = new List<object>();
                catalog[addressOrLabel] = assets;
            }
            assets.Add(asset);
        }

        // Empties the catalog and drops the loads still pending (done on every scene load too).
        public static void HostClear()
        {
            catalog.Clear();
            pending.Clear();
        }

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(string key)
        {
            var op = new LoadOperation<TObject>
            {
                resolve = assets =>
                {
                    foreach (object asset in assets)
                    {
                        if (asset is TObject match)
                        {
                            return (true, match);
                        }
                    }
                    return (false, default(TObject));
                }
            };
            return Start(op, key);
        }

        // Result lists every asset of the type under the key; callback runs for each before Completed.
        public static AsyncOperationHandle<IList<TObject>> LoadAssetsAsync<TObject>(string key, Action<TObject> callback)
        {
            var op = new LoadOperation<IList<TObject>>
            {
                resolve = assets =>
                {
                    var matches = new List<TObject>();
                    foreach (object asset in assets)
                    {
                        if (asset is TObject match)
                        {
                            matches.Add(match);
                            callback?.Invoke(match);
                        }
                    }
                    return matches.Count > 0 ? (true, (IList<TObject>)matches) : (false, null);
                }
            };
            return Start(op, key);
        }

        public static void Release<TObject>(AsyncOperationHandle<TObject> handle)
        {
            handle.Release();
        }

        private static AsyncOperationHandle<TObject> Start<TObject>(LoadOperation<TObject> op, string key)
        {
            Hook();
            op.key = key;
            op.startedAtFrame = Time.frameCount;
            pending.Add(op);
            return new AsyncOperationHandle<TObject>(op);
        }

        private static void Hook()
        {
            if (hooked)
            {
                return;
            }
            hooked = true;
            EngineHost.AfterUpdate += Tick;
            EngineHost.SceneUnloading += HostClear;
        }

        // Finishes the loads started before this frame; loads started during it finish on the next.
        private static void Tick()
        {
            foreach (LoadOperation op in pending.ToArray())
            {
                if (op.startedAtFrame >= Time.frameCount || !pending.Contains(op))
                {
                    continue;
                }
                pending.Remove(op);
                if (!op.released)
                {
                    catalog.TryGetValue(op.key, out List<object> assets);
                    op.Finish(assets);
                }
            }
        }
    }
}
