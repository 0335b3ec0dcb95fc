/*
 * Tracks the ids of effects spawned for one owner transform, while VFXManager keeps the effect
 * objects themselves. Each time an effect is needed, its id is looked up through
 * Singleton<VFXManager>.Instance. The Play overloads load an effect, either attach it to the owner
 * or place it at the owner's pose, then start it and record its id. Update removes ids whose
 * effect is gone or Finished, and Play and OwnId call it first. Stop, StopAll and StopAllBinded
 * unload effects, while SetVFXIds and the Separate methods move ids in or out without stopping
 * anything.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PelroTo.VFX
{
    public class BindVFXContainer
    {
        private Transform m_owner = null;
        /// <summary>
        /// Order is not kept: removals swap the removed id with the last one, so indices shift.
        /// </summary>
        private List<uint> m_vfxIds = new List<uint>();
    
        public Transform owner { get { return m_owner; } set { m_owner = value; } }

        public BindVFXContainer()
        {
            
        }

        public void Bind(Transform owner)
        {
            // A different owner, including null after an owner was set, unloads every tracked
            // effect. Binding the same owner again keeps them playing. Setting the owner property
            // directly skips this.
            if (m_owner != owner)
            {
                StopAll();
            }

            m_owner = owner;
        }

        /// <summary>
        /// Compacts the list in place and returns how many ids remain. Each dead id is swapped to
        /// the end of the live region, cur shrinks, and i steps back so the swapped-in id is
        /// checked too. Example: [A,B,C] with B finished becomes [A,C,B], C is checked at index 1,
        /// and RemoveRange(2,1) leaves [A,C].
        /// </summary>
        public int Update()
        {
            if (m_vfxIds.Count > 0)
            {
                var vm = Singleton<VFXManager>.Instance;
                int cur = m_vfxIds.Count - 1;
                int unRef = 0;
                for (int i = 0; i <= cur; ++i)
                {
                    VFXBase t = vm.Get(m_vfxIds[i]);
                    if (t == null || t.state == VFXState.Finished)
                    {
                        if (cur != i)
                        {
                            var tmp = m_vfxIds[cur];
                            m_vfxIds[cur] = m_vfxIds[i];
                            m_vfxIds[i] = tmp;
                        }
                        --cur;
                        --i;

                        ++unRef;
                    }
                }
                if (unRef > 0)
                {
                    m_vfxIds.RemoveRange(m_vfxIds.Count - unRef, unRef);
                }
            }
            return m_vfxIds.Count;
        }

        /// <summary>
        /// For each effect that UnityUtils.FindParent relates to owner, the name of its current
        /// parent is searched under m_owner. On a match the effect is moved there, reset and
        /// tracked. Every other effect is finished and detached, and those outside owner also go to
        /// oRemains. Missing effects are skipped. Returns how many ids were added.
        /// </summary>
        public int SetVFXIds(Transform owner, List<uint> ids, List<uint> oRemains = null)
        {
            int count = 0;
            var vm = Singleton<VFXManager>.Instance;
            for (int i = 0; i < ids.Count; ++i)
            {
                uint uid = ids[i];
                VFXBase v = vm.Get(uid);
                if (v != null)
                {
                    Transform parent = null;
                    Transform vTrans = v.transform;
                    if (null != UnityUtils.FindParent(vTrans, owner))
                    {
                        string oname = vTrans.parent ? vTrans.parent.name : string.Empty;
                        parent = UnityUtils.SearchHierarchy(m_owner, oname);
                        if (parent != null)
                        {
                            m_vfxIds.Add(uid);
                            ++count;
                        }
                        else
                        {
                            Debug.LogWarning("vfx parent[" + oname + "] not found on " + m_owner);
                            v.Finish();
                        }
                    }
                    else
                    {
                        if (oRemains != null)
                        {
                            oRemains.Add(uid);
                        }
                        Debug.LogWarning("vfx[" + v.id + "] is not belong to the owner you specified!");
                        v.Finish();
                    }
                
                    // parent is null in both rejection branches, so every rejected effect ends up
                    // at the scene root.
                    if (parent != null)
                    {
                        vTrans.parent = parent;
                        UnityUtils.Reset(vTrans);
                    }
                    else
                    {
                        vTrans.parent = null;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Returns the ids whose effect has a parent and stops tracking them without stopping or
        /// detaching the effects. Unparented ids stay, and ids with no effect are dropped. Returns
        /// null when nothing is tracked.
        /// </summary>
        public List<uint> SeparateAllBindedVFXIds()
        {
            List<uint> bindedVFXIds = null;
            if (m_vfxIds.Count > 0)
            {
                var vm = Singleton<VFXManager>.Instance;
                List<uint> unbindedIds = new List<uint>();
                bindedVFXIds = new List<uint>();
                for (int i=0, cnt = m_vfxIds.Count; i < cnt; ++i)
                {
                    uint uid = m_vfxIds[i];
                    VFXBase v = vm.Get(uid);
                    if(v != null)
                    {
                        if (v.transform.parent != null)
                        {
                            bindedVFXIds.Add(uid);
                        }
                        else
                        {
                            unbindedIds.Add(uid);
                        }
                    }
                }
            
                m_vfxIds = unbindedIds;
                Update();
            }

            return bindedVFXIds;
        }

        /// <summary>
        /// Swap-with-last removal: constant time, order not kept.
        /// </summary>
        private static void RemoveAt(List<uint> list, int index)
        {
            int cur = list.Count - 1;
            if (cur != index)
            {
                var tmp = list[cur];
                list[cur] = list[index];
                list[index] = tmp;
            }
            list.RemoveAt(cur);
        }

        /// <summary>
        /// Returns true only when a tracked, parented effect is detached and untracked. A missing
        /// effect's id is removed but returns false, and an unparented effect stays tracked.
        /// </summary>
        public bool SeparateBindedVFXId( uint id )
        {
            int index = m_vfxIds.IndexOf( id );
            if( index < 0 )
                return false;

            bool unbindSucc = false;
            var vm = Singleton<VFXManager>.Instance;
            VFXBase v = vm.Get( id );
            if (v == null || (v != null && v.transform.parent != null))
            {
                RemoveAt(m_vfxIds, index);
                if (v != null)
                {
                    v.transform.parent = null;
                    unbindSucc = true;
                }
            }

            return unbindSucc;
        }

        /// <summary>
        /// Unloads only parented effects. Update then drops the ids that Get no longer finds or
        /// that report Finished.
        /// </summary>
        public void StopAllBinded()
        {
            if (m_vfxIds.Count > 0)
            {
                var vm = Singleton<VFXManager>.Instance;
                if (vm != null)
                {
                    for (int i = 0, cnt = m_vfxIds.Count; i < cnt; ++i)
                    {
                        uint uid = m_vfxIds[i];
                        VFXBase v = vm.Get(uid);
                        if(v != null && v.transform.parent != null)
                        {
                            vm.Unload(uid);
                        }
                    }
                    Update();
                }
            }
        }

        /// <summary>
        /// The list is cleared even without a VFXManager instance, forgetting ids that were not
        /// unloaded.
        /// </summary>
        public void StopAll()
        {
            if( m_vfxIds.Count > 0 )
            {
                var vm = Singleton<VFXManager>.Instance;
                if( vm != null )
                {
                    for (int i = 0, cnt = m_vfxIds.Count; i < cnt; ++i)
                    {
                        vm.Unload(m_vfxIds[i]);
                    }
                }
                m_vfxIds.Clear();
            }
        }

        /// <summary>
        /// vfxId gets the new id, or InvalidId with a null return when loading fails. A bound
        /// effect goes under trans ?? m_owner at zero local position. Otherwise it stays at the
        /// root and copies that transform.
        /// </summary>
        public T Play<T> ( string prefabPath, out uint vfxId, bool bind = false, Transform trans = null, int layer = 0, 
                           float speedScale = 1.0f, float scaleSize = 1.0f, bool withRootPath = true) where T : VFXBase
        {

            Update();

            T vfx = Singleton<VFXManager>.Instance.LoadVFXSync<T>(prefabPath, withRootPath);
            if (vfx != null && vfx.id != VFXBase.InvalidId)
            {    
                if (vfx.gameObject.layer != layer)
                {
                    UnityUtils.SetLayerRecursively(vfx.transform, layer);
                }
                if (bind && m_owner != null)
                {
                    vfx.transform.parent = trans ?? m_owner;
                    vfx.transform.localPosition = Vector3.zero;
                    vfx.transform.localScale = Vector3.one;
                    vfx.transform.localRotation = Quaternion.identity;

                }
                else
                {
                    vfx.transform.parent = null;
                    UnityUtils.CopyTransformSRT(trans ?? m_owner, vfx.transform);
                }

                // Runs in both branches, so an unbound effect keeps only the copied position.
                // VFXffect.Play then writes scaleSize into localScale.
                vfx.transform.localRotation = Quaternion.identity;
                vfx.transform.localScale = Vector3.one;
                vfx.SetLODAutomatically();
                vfx.SetSpeedScale(speedScale);
                vfx.SetScaleSize(scaleSize);
                vfx.Play();

                vfxId = vfx.id;
                m_vfxIds.Add(vfx.id);

                return vfx;
            }

            vfxId = VFXBase.InvalidId;
            return null;
        }

        /// <summary>
        /// Always loads a VFXffect and returns its id or InvalidId. Binding keeps the existing
        /// local scale. direction sets a world rotation facing it, and localPosition overrides the
        /// placement above.
        /// </summary>
        public uint Play (string prefabPath, bool bind=false, Transform trans=null, Vector3? direction=null, int layer=0, 
                            float speedScale = 1.0f, float scaleSize=1.0f, Vector3? localPosition = null, bool withRootPath = true)
        {
            
            Update();

            VFXffect vfx = Singleton<VFXManager>.Instance.LoadVFXSync<VFXffect>(prefabPath, withRootPath);
            if(vfx != null && vfx.id != VFXBase.InvalidId)
            {
                if (vfx.gameObject.layer != layer)
                {
                    UnityUtils.SetLayerRecursively(vfx.transform, layer);
                }
                if (bind && m_owner != null)
                {
                    vfx.transform.parent = trans ?? m_owner;
                    vfx.transform.localPosition = Vector3.zero;
                    vfx.transform.localRotation = Quaternion.identity;
                }
                else
                {
                    vfx.transform.parent = null;
                    UnityUtils.CopyTransformSRT(trans ?? m_owner, vfx.transform);
                }

                // With particle systems, the requested size is multiplied by the local x scale
                // left after ResetLossyScale. Example: scaleSize 2 and local x 0.5 give
                // SetScaleSize(1).
                if (vfx.m_particleSystems != null && vfx.m_particleSystems.Length > 0)
                {
                    UnityUtils.ResetLossyScale(vfx.transform);
                    vfx.SetScaleSize(scaleSize * vfx.transform.localScale.x);
                }
                else
                {
                    vfx.SetScaleSize(scaleSize);
                }
                vfx.SetLODAutomatically();
                if (direction != null)
                {
                    vfx.transform.rotation = Quaternion.LookRotation(direction.Value);
                }
                if (localPosition != null)
                {
                    vfx.transform.localPosition = localPosition.Value;
                }
                vfx.SetSpeedScale(speedScale);
                vfx.Play();

                m_vfxIds.Add(vfx.id);
                return vfx.id;
            }
            return VFXBase.InvalidId;
        }

        public bool HasId(uint id)
        {
            int index = m_vfxIds.IndexOf(id);
            if (index < 0)
                return false;
            return true;
        }

        /// <summary>
        /// Returns false for InvalidId, an already tracked id or a missing effect. Otherwise the
        /// effect is parented to trans ?? m_owner when bind is set and an owner exists, else to
        /// m_owner, then reset. Returns true even if the following Update drops it as Finished.
        /// </summary>
        public bool OwnId(uint id, bool bind = false, Transform trans = null)
        {
            if(id == VFXBase.InvalidId)
                return false;

            int index = m_vfxIds.IndexOf(id);
            if (index >= 0)
            {
                return false;
            }

            var vm = Singleton<VFXManager>.Instance;
            VFXBase v = vm.Get(id);
            if (v != null)
            {
                m_vfxIds.Add(id);
                if (bind && m_owner != null)
                {
                    v.transform.parent = trans ?? m_owner;
                }
                else
                {
                    v.transform.parent = m_owner;
                }
                UnityUtils.Reset(v.transform);
                Update();
            }

            return v != null;
        }

        /// <summary>
        /// Returns true for any tracked id. The id is removed only when Unload succeeds, otherwise
        /// Update prunes it later.
        /// </summary>
        public bool Stop(uint id)
        {
            if( id == VFXBase.InvalidId )
                return false;

            int index = m_vfxIds.IndexOf(id);
            if( index < 0 )
                return false;

            var vm = Singleton<VFXManager>.Instance;
            if (vm.Unload(id))
            {
                int cur = m_vfxIds.Count - 1;
                if (cur != index)
                {
                    var tmp = m_vfxIds[cur];
                    m_vfxIds[cur] = id;
                    m_vfxIds[index] = tmp;
                }
                m_vfxIds.RemoveAt(cur);
            }

            return true;
        }
    }
}
