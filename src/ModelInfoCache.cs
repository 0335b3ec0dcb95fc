/*
 * Per-model component that holds its renderers, particle systems and each system's original
 * particle settings, and rescales those settings to the model's world scale. Awake caches the
 * transform and starts every particle system; Update then compares the lossy x scale each frame
 * and, on a change, multiplies the stored originals by it. A model with no stored particle info
 * disables the component, so Update stops running for it. Static LOD level and density values
 * decide which systems stay active and how many particles each may emit.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Object = UnityEngine.Object;

namespace PelroTo
{
    [ExecuteInEditMode]
    public class ModelInfoCache : MonoBehaviour
    {
        public Renderer[] m_mainRenderers;
        public Renderer[] m_otherRenderers;
        public ParticleSystem[] m_particleSystems;
        /// <summary>
        /// One entry per scaled particle system, pointing into m_particleSystems by psIndex and
        /// holding the values that scale factors multiply.
        /// </summary>
        public OriPSInfo[] m_particleSystemsInfo;

        [Serializable]
        public struct OriPSInfo
        {
            /// <summary>
            /// Index into m_particleSystems; it must be in range for SetScale and ReflushSelfLOD.
            /// </summary>
            public int psIndex;
            /// <summary>
            /// The system stays active only while the current LOD level is at least this value.
            /// </summary>
            public int lod;
            public float startSpeed;
            public float startSize;
            public float gravityModifier;
            public int maxParticle;
            public float velocity_y;
        }

        public Transform[] m_subSlots;
        protected SortedList<int, Transform> m_subSlotsLut;
        public Collider m_collider;

        public Animation m_animation;

        /// <summary>
        /// LOD level last applied by ReflushSelfLOD; a differing static level triggers a refresh.
        /// </summary>
        protected int m_curLod;
        /// <summary>
        /// Systems whose start lifetime exceeds this many seconds are cleared on a non-restart
        /// rescale while emitting.
        /// </summary>
        private const float _MaxStartLifetimeToClear = 2.0f;

        private static int _modelVfxLOD = 2;
        public static int modelVfxLOD
        {
            get
            {
                return _modelVfxLOD;
            }
            set
            {
                // Values outside 1 to 3 are clamped, so setting 5 stores 3 and setting 0 stores 1.
                int limitedValue = Mathf.Clamp(value, 1, 3);
                if (limitedValue != _modelVfxLOD)
                {
                    _modelVfxLOD = limitedValue;
                }
            }
        }
        private static float m_particleDensity = 1f;
        private static int m_maxParticles = 0;

        public static float particleDensity
        {
            get
            {
                return m_particleDensity;
            }
            set
            {
                // Clamped to 0..1; with 0.5 each system's particle limit halves in ReflushSelfLOD.
                float limited = Mathf.Clamp01(value);
                if (limited != m_particleDensity)
                {
                    m_particleDensity = limited;
                }
            }
        }

        /// <summary>
        /// Scale last applied to the particle settings, compared against the current lossy scale.
        /// </summary>
        protected float m_curScale = 1f;
        protected Transform m_transform;

        /// <summary>
        /// Only the x axis of the world scale is used, and it reads m_transform, so Awake must have
        /// cached it first.
        /// </summary>
        public float curScale { get { return m_transform.lossyScale.x; } }

        /// <summary>
        /// Hides the inherited transform property with the reference cached in Awake.
        /// </summary>
        public Transform transform { get { return m_transform; } }

        /// <summary>
        /// With ExecuteInEditMode this also runs in the editor, so particle systems start playing
        /// there too.
        /// </summary>
        private void Awake()
        {
            m_transform = base.transform;
            ActiceAllVfx(true);
        }

        /// <summary>
        /// Null entries are skipped; deactivating sets the object inactive and then pauses the
        /// system.
        /// </summary>
        public void ActiceAllVfx(bool active)
        {
            if (m_particleSystems != null)
            {
                for (int i = 0; i < m_particleSystems.Length; i++)
                {
                    if (m_particleSystems[i] != null)
                    {
                        m_particleSystems[i].gameObject.SetActive(active);
                        if (active)
                        {
                            m_particleSystems[i].Play();
                        }
                        else
                        {
                            m_particleSystems[i].Pause();
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Rescales with restart only when the scale changed since last applied; when particle info
        /// exists the component is enabled again, since a long-lived object may have been disabled.
        /// </summary>
        internal void OnSpawned()
        {
            UpdateScale(false, true);
            if (m_particleSystemsInfo != null && m_particleSystemsInfo.Length > 0)
            {
                if (!enabled)   // 保活较久的物体，可能会被动态裁掉，这里需要开启
                {
                    enabled = true;
                }
            }
        }

        /// <summary>
        /// Turns all renderers back on, undoing any EnableAllRenderers(false).
        /// </summary>
        internal void OnDespawned()
        {
            EnableAllRenderers(true);
        }

        void OnDestroy()
        {
        }

        #region Renderer Method
        /// <summary>
        /// Moves this object and the objects of all listed renderers and particle systems onto the
        /// layer, without touching children that are not listed.
        /// </summary>
        public void SetRenderersLayer(int layer)
        {
            gameObject.layer = layer;
            if (m_mainRenderers != null && m_mainRenderers.Length > 0)
            {
                for (int i = 0; i < m_mainRenderers.Length; ++i)
                {
                    m_mainRenderers[i].gameObject.layer = layer;
                }
            }
            if(m_otherRenderers != null && m_otherRenderers.Length > 0)
            {
                for (int i = 0; i < m_otherRenderers.Length; ++i)
                {
                    m_otherRenderers[i].gameObject.layer = layer;
                }
            }
            if (m_particleSystems != null && m_particleSystems.Length > 0)
            {
                for (int i = 0; i < m_particleSystems.Length; ++i)
                {
                    m_particleSystems[i].gameObject.layer = layer;
                }
            }
        }
        /// <summary>
        /// 设置显隐
        /// </summary>
        /// <param name="enable"></param>
        public void EnableAllRenderers(bool enable = true)
        {
            if (m_mainRenderers != null && m_mainRenderers.Length > 0)
            {
                for (int i = 0; i < m_mainRenderers.Length; ++i)
                {
                    m_mainRenderers[i].enabled = enable;
                }
            }
            if (m_otherRenderers != null && m_otherRenderers.Length > 0)
            {
                for (int i = 0; i < m_otherRenderers.Length; ++i)
                {
                    m_otherRenderers[i].enabled = enable;
                }
            }
        }
        /// <summary>
        /// /设置模型的主体和碰撞盒的层
        /// </summary>
        /// <param name="layer"></param>
        public void SetMainLayer(int layer)
        {
            // The collider's object is set first, then SetRenderersLayer sets this object's layer
            // again along with the renderers.
            gameObject.layer = layer;
            if (m_collider != null)
            {
                m_collider.gameObject.layer = layer;
            }
            SetRenderersLayer(layer);
        }
        /// <summary>
        /// 获取主体模型的的层
        /// </summary>
        /// <returns></returns>
        public int GetMainLayer()
        {
            return gameObject.layer;
        }

        #endregion

        /// <summary>
        /// Forces a rescale with restart even when the scale is unchanged, clearing every scaled
        /// system; Unity also calls Reset when the component is reset in the editor.
        /// </summary>
        public void Reset()
        {
            UpdateScale(true, true);
        }

        /// <summary>
        /// 更新缩放比例
        /// </summary>
        /// <param name="force">强制缩放</param>
        /// <param name="restart">是否重新开始</param>
        /// <returns></returns>
        private bool UpdateScale(bool force = false, bool restart = false)
        {
            // With no particle info there is nothing to scale, so the component disables itself
            // and Update stops calling this.
            if (m_particleSystemsInfo != null && m_particleSystemsInfo.Length > 0)
            {
                float tmpNewScale = curScale;
                // Changes under 0.0001 are ignored, so a scale going from 1.0 to 1.00005 does not
                // rescale.
                if (force || Mathf.Abs(m_curScale - tmpNewScale) > 0.0001f)
                {
                    m_curScale = tmpNewScale;
                    SetScale(m_curScale, restart);
                }

                return true;
            }
            else
            {
                enabled = false;
            }
            return false;
        }

        /// <summary>
        /// 缩放：这里用处在于调整特效
        /// </summary>
        /// <param name="scaleFactor"></param>
        private bool SetScale(float scaleFactor, bool restart = false)
        {
            var tmpParts = m_particleSystemsInfo;
            if (tmpParts != null && tmpParts.Length > 0)
            {
                for (int i = 0; i < tmpParts.Length; i++)
                {
                    // Inactive systems, such as those switched off by ReflushSelfLOD, keep their
                    // previous multipliers until the next rescale.
                    var tmpCurPS = m_particleSystems[tmpParts[i].psIndex];
                    if (tmpCurPS != null && tmpCurPS.gameObject.activeSelf)
                    {
                        var velModule = tmpCurPS.velocityOverLifetime;
                        // Each multiplier is the stored original times the scale: a start speed of
                        // 2 at scale 0.5 becomes 1.
                        velModule.yMultiplier = tmpParts[i].velocity_y * scaleFactor;

                        var main = tmpCurPS.main;
                        main.startSpeedMultiplier = tmpParts[i].startSpeed * scaleFactor;
                        // Systems with a real start speed keep at least 0.01, so shrinking 0.02 by
                        // 0.1 gives 0.01 rather than 0.002.
                        if (tmpParts[i].startSpeed >= 0.01f)
                        {
                            main.startSpeedMultiplier = Math.Max(main.startSpeedMultiplier, 0.01f);
                        }
                        main.startSizeMultiplier = tmpParts[i].startSize * scaleFactor;
                        main.gravityModifierMultiplier = tmpParts[i].gravityModifier * scaleFactor;

                        // 当缩放的时候才属于重新开始，这里要看具体玩法，根据效果需求的情况来看
                        // 例如一些buff特效，则不能重新开始
                        // 如果需要彻底重新开始，比如销毁，死亡的时候
                        if (restart)
                        {
                            // Clear(true) also clears child particle systems.
                            tmpCurPS.Clear(true);
                        }
                        else
                        {
                            // Without restart, only long-lived systems that are emitting and not
                            // stopped are cleared, without their children, so particles spawned at
                            // the previous size do not linger.
                            if (main.startLifetimeMultiplier > _MaxStartLifetimeToClear && tmpCurPS.enableEmission && !tmpCurPS.isStopped)
                            {
                                tmpCurPS.Clear(false);
                            }
                        }
                    }
                }

                if (!enabled) // 如果被裁掉，这里开始
                {
                    enabled = true;
                }
            }
            else
            {
                enabled = false;
            }

            return enabled;
        }

        /// <summary>
        /// 作为单帧LOD裁剪方法被调用
        /// </summary>
        void OnEnable()
        {
            // 主动拉取一次数据
            UpdateScale(false, false);
        }

        /// <summary>
        /// Scales a particle limit by density, keeping at least 1: density 0.5 with 100 gives 50,
        /// density 0 gives 1; limits of 1 or less are returned unchanged.
        /// </summary>
        int FixMaxParticle(float density, int maxParticles)
        {
            if (maxParticles > 1)
            {
                return Mathf.Clamp((int)(density * maxParticles), 1, maxParticles);
            }
            return maxParticles;
        }

        // 仅Local LOD有；这个方法存在的意义是每一个脚本都会从管理器拉取自己要的属性，比如粒子数，还可以将（更新lod的顺序调整）
        int ReflushSelfLOD(bool force = false)
        {
            // Returns the sum of particle limits of the systems left active, or 0 when nothing was
            // refreshed.
            int finalParticleCount = 0;
            if (m_particleSystems != null && m_particleSystems.Length > 0)
            {
                // Runs only when forced or when the static LOD level differs from the one last
                // applied.
                if (force || m_curLod != _modelVfxLOD)
                {
                    // 记录最新的LOD
                    m_curLod = _modelVfxLOD;

                    // 启动全部进行判定
                    var tmpParts = m_particleSystemsInfo;
                    if (tmpParts != null && tmpParts.Length > 0)
                    {
                        for (int i = 0; i < tmpParts.Length; ++i)
                        {
                            // 无论是全局LOD还是局部LOD都会进行处理这里的类是特殊类，用来做全局和局部的使用
                            var ps = m_particleSystems[tmpParts[i].psIndex];
                            if (ps == null)
                            {
                                continue;
                            }
                            // 只有等于和小于该LOD才显示
                            if (m_curLod >= tmpParts[i].lod)
                            {
                                // With LOD 2 a system tagged lod 1 or 2 stays active and gets a
                                // density-scaled limit, while one tagged 3 is deactivated.
                                ps.gameObject.SetActive(true);
                                ps.maxParticles = FixMaxParticle(m_particleDensity, tmpParts[i].maxParticle);
                                finalParticleCount += ps.maxParticles;

                                // 计数器目的是整体计算粒子数量
                            }
                            else
                            {
                                ps.gameObject.SetActive(false);
                            }
                        }
                    }
                }
            }
            return finalParticleCount;
        }

        private static Action<bool, ModelInfoCache> _ModelsWithVFX_It = (bool force, ModelInfoCache c) =>
        {
            if(c != null)   // ps似乎可能为null，暂且加上吧
                c.ReflushSelfLOD(force);
        };

        /// <summary>
        /// Runs every frame while enabled, so a scale change is applied on the next frame.
        /// </summary>
        void Update()
        {
            UpdateScale();
        }
    }
}
