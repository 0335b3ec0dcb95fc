/*
 * Runs an effect built from an optional Animator, an optional Animation, child particle systems
 * and trail renderers. CacheComponents gathers these and snapshots each particle system's original
 * speed, size, gravity and y-velocity multipliers into m_particleSystemsInfo. Play, PS_ResetInfo
 * and OnUpdateScale read that array at the same index, so CacheComponents must run first. Play
 * restarts the sources scaled by the lossy scale, Tick moves the effect to Finished or Stoped once
 * all have ended, and Stop halts them early.
 */
using System;
using UnityEngine;
using Xft;

public class VFXffect : VFXBase {

    /// <summary>
    /// Original values stored at the index of their system in m_particleSystems. lod is the lowest
    /// levelOfDetail at which the system is active.
    /// </summary>
    [Serializable]
    public struct OriPSInfo
    {
        public int psIndex;
        public int lod;
        public float startSpeed;
        public float startSize;
        public float gravityModifier;
        public float velocity_y;
    }

    [Serializable]
    public struct OriXffectInfo
    {
        public int xffectIndex;
        public int lod;
        public Vector4 scaleSize;
        public float originSpeed;
        public EMITTYPE emitType;
        public float radius;
        public Vector3 boxSize;
    }

    /// <summary>
    /// Start lifetime in seconds above which OnUpdateScale clears live particles.
    /// </summary>
    private const float _MaxStartLifetimeToClear = 2f;

    public Animator m_animator = null;
    public Animation m_animation = null;
    public Renderer[] m_renderers = null;
    public ParticleSystem[] m_particleSystems = null;
    public TrailRenderer[] m_trailRenderers = null;
    [SerializeField]
    public OriXffectInfo[] m_xffectsInfo = null;
    [SerializeField]
    public OriPSInfo[] m_particleSystemsInfo = null;

    protected override bool OnCreate()
    {
        return true;
    }

    protected override void OnRelease()
    {
    }

    /// <summary>
    /// Stop already finishes a play-once effect and notifies, so this ChangeState then returns
    /// false. It returns true only when Stop left the effect Stoped or it was not playing.
    /// </summary>
    public override bool Finish(bool notify)
    {
        Stop(notify);
        return ChangeState(VFXState.Finished, notify);
    }

    /// <summary>
    /// Works only while Playing. Returns true when an Animator or a particle system array exists;
    /// an Animation alone does not count. Looping effects end as Stoped, which Play accepts again.
    /// </summary>
    public override bool Stop(bool notify)
    {
        if( m_state != VFXState.Playing )
            return false;

        bool ret = false;
        if (m_animator != null)
        {
            m_animator.enabled = false;
            m_animator.speed = 1.0f;
            ret = true;
        }

        if (m_animation != null)
        {
            m_animation.Stop();
        }

        if (m_particleSystems != null)
        {
            for (int i = 0; i < m_particleSystems.Length; ++i)
            {
                ParticleSystem ps = m_particleSystems[i];
                if (ps != null)
                {
                    ps.Stop(false);
                    ps.Clear(false);
                    ps.playbackSpeed = 1.0f;
                    ps.enableEmission = false;
                }
            }
            ret = true;
        }

        if(m_playOnce)
        {
            ChangeState(VFXState.Finished, notify);
        }
        else
        {
            ChangeState(VFXState.Stoped, notify);
        }

        return ret;
    }

    /// <summary>
    /// Refuses a Finished effect. A Playing play-once effect is stopped first, which passes through
    /// Finished and fires onFinish before returning to Playing. Returns whether any source started.
    /// </summary>
    public override bool Play(bool playOnce = true, bool notify = true, bool tickNow = true)
    {
        if( m_state == VFXState.Playing )
        {
            Stop(notify);
        }
        else if(m_state == VFXState.Finished)
        {
            return false;
        }
        m_playOnce = playOnce;
        // Reads the value given to SetScaleSize, so that call has to come before Play.
        m_transform.localScale = Vector3.one * scaleSize;
        bool ret = false;

        if (m_animator != null)
        {
            m_animator.enabled = true;
            m_animator.speed = speedScale;
            AnimatorStateInfo asi = m_animator.GetCurrentAnimatorStateInfo(0);
            // Restarts the current Animator state on layer 0 from normalized time 0.
            m_animator.Play(asi.nameHash, 0, 0f);
            ret = true;
        }

        if (m_animation != null && m_animation.GetClipCount() > 0)
        {
            m_animation.Play();
            ret |= m_animation.isPlaying;
        }
        ret |= Xffect_ResetInfo();
        
        ret |= PS_ResetInfo();

        ChangeState(VFXState.Playing, notify);

        // An immediate Tick can end the effect in this same call when no source is running.
        if (tickNow)
        {
            Tick(Time.deltaTime);
        }
        return ret;
    }

    protected bool Xffect_ResetInfo()
    {
        return false;
    }

    /// <summary>
    /// Plays each system whose lod is at most levelOfDetail and deactivates the rest. Multipliers
    /// are rebuilt from the stored originals, so repeated plays do not compound. Example: startSize
    /// 0.5 at lossy scale 2 becomes 1.
    /// </summary>
    protected bool PS_ResetInfo()
    {
        bool ret = false;
        if (m_particleSystems != null && m_particleSystems.Length > 0 && transform != null)
        {
            float scaleFactor = m_transform.lossyScale.x;
            for (int i = 0; i < m_particleSystems.Length; ++i )
            {
                ParticleSystem ps = m_particleSystems[i];
                if (ps != null && levelOfDetail >= m_particleSystemsInfo[i].lod)
                {
                    {
                    
                            ps.gameObject.SetActive(true);

                            ParticleSystem.VelocityOverLifetimeModule vol = ps.velocityOverLifetime;
                            vol.yMultiplier = m_particleSystemsInfo[i].velocity_y * scaleFactor;

                            ParticleSystem.MainModule psMainModule = ps.main;
                            psMainModule.startSpeedMultiplier = m_particleSystemsInfo[i].startSpeed * scaleFactor;
                            psMainModule.startSizeMultiplier = m_particleSystemsInfo[i].startSize * scaleFactor;
                            psMainModule.gravityModifierMultiplier = m_particleSystemsInfo[i].gravityModifier * scaleFactor;
                            psMainModule.simulationSpeed = m_speedScale;
                            ps.time = 0;

                            ParticleSystem.EmissionModule emission = ps.emission;
                            emission.enabled = true;

                            ps.Clear(false);
                            ps.Play();
                            ret = true;
                    }
                }
                else if (ps != null)
                {
                    ps.gameObject.SetActive(false);
                    
                    ParticleSystem.EmissionModule emission = ps.emission;
                    emission.enabled = false;
                }
            }
        }

        // Enabling runs OnEnable and ResetScale, and lets Update follow later scale changes.
        if (ret)
        {
            enabled = true;
        }

        return ret;
    }

    protected void TR_PlayState(bool toPlay = true)
    {
        if(m_trailRenderers != null)
        {
            for (int i = 0; i < m_trailRenderers.Length; ++i )
            {
                TrailRenderer tr = m_trailRenderers[i];
                if(tr != null)
                {
                    tr.enabled = toPlay;
                }
            }
        }
    }

    /// <summary>
    /// Clamps each renderer's maxParticleSize to 0..1 and gives every present system lod 1. maxLOD
    /// therefore stays 3, and the error is logged, only when every entry is null. Null entries keep
    /// default values.
    /// </summary>
    private void PS_InitOriInfo()
    {
        if (m_particleSystems != null && m_particleSystems.Length > 0)
        {
            m_particleSystemsInfo = new OriPSInfo[m_particleSystems.Length];
            OriPSInfo[] cache = m_particleSystemsInfo;
            int maxLOD = 3;
            for(int i = 0; i < m_particleSystems.Length; ++i)
            {
                ParticleSystem ps = m_particleSystems[i];
                if(ps == null)
                    continue;

                ParticleSystemRenderer psr = ps.GetComponent<ParticleSystemRenderer>();
                if(psr != null)
                {
                    psr.maxParticleSize = Mathf.Clamp01(psr.maxParticleSize);
                }

                int defLod = 1;

                cache[i].psIndex = i;
                cache[i].lod = Mathf.Clamp(defLod, 1, 3);
                cache[i].startSpeed = ps.main.startSpeedMultiplier;
                cache[i].startSize = ps.main.startSizeMultiplier;
                cache[i].gravityModifier = ps.main.gravityModifierMultiplier;
                cache[i].velocity_y = ps.velocityOverLifetime.yMultiplier;

                if(cache[i].lod < maxLOD)
                {
                    maxLOD = cache[i].lod;
                }
            }

            if(maxLOD != 1)
            {
                Debug.LogError("There is no lowest lod for this vfx: " + transform);
            }
            // Finds the first other system in array order on this system's transform or an
            // ancestor below m_transform, and raises this system's lod to that one if it is lower.
            // Example: a parent at lod 2 lifts its lod 1 child to 2, so at levelOfDetail 1 neither
            // plays.
            for(int i = 0; i < cache.Length; ++i)
            {
                ParticleSystem temp = m_particleSystems[cache[i].psIndex];
                int findIndex = -1;
                {
                    for(int j = 0; j < m_particleSystems.Length && findIndex == -1; ++j)
                    {
                        if(temp == m_particleSystems[j])
                        {
                            continue;
                        }
                        Transform otherTrans = m_particleSystems[j].transform;
                        Transform findTrans = temp.transform;
                        while(findTrans != m_transform)
                        {
                            if(findTrans == otherTrans)
                            {
                                findIndex = j;
                                break;
                            }
                            else
                            {
                                findTrans = findTrans.parent;
                            }
                        }
                        
                    }
                }
                if(findIndex != -1 && cache[i].lod < cache[findIndex].lod)
                {
                    OriPSInfo changeInfo = cache[i];
                    changeInfo.lod = cache[findIndex].lod;
                    cache[i] = changeInfo;
                }
            }
            
        }
    }

	/// <summary>
	/// The effect ends when the Animation is not playing, a non-looping Animator state has reached
	/// normalized time 1, and no particle system is present, active, unstopped and emitting. A
	/// looping Animator state never counts as ended. An inactive GameObject ends it regardless.
	/// </summary>
	public override void Tick(float deltaTime) {
        if (m_state == VFXState.Playing)
        {
            m_time += deltaTime;

			bool bAnimationEnd = true;
			bool bAnimatorEnd = true;
			bool bXffectEnd = true;
			bool bParticleSystemEnd = true;
			
            if( m_animation != null )
            {
				bAnimationEnd = !m_animation.isPlaying;
            }

			if (m_animator != null) 
			{
				AnimatorStateInfo asi = m_animator.GetCurrentAnimatorStateInfo(0);
                if (!asi.loop && asi.normalizedTime >= 1.0f)
                {
                    bAnimatorEnd = true;
                }
                else
                {
                    bAnimatorEnd = false;
                }
			}

			// bXffectEnd is fixed to true, so it never holds the effect open.
			bXffectEnd = true;
			if (m_particleSystems != null) 
			{
                int activeParticleSystemCount = m_particleSystems.Length;
                for (int i = 0, length = activeParticleSystemCount; i < length; ++i)
                {
                    ParticleSystem ps = m_particleSystems[i];
                    if (ps == null)
                    {
                        --activeParticleSystemCount;
                        continue;
                    }
                    else if (!ps.gameObject.activeSelf)
                    {
                        --activeParticleSystemCount;
                        continue;
                    }
                    else if (ps.isStopped || ps.enableEmission == false)
                    {
                        --activeParticleSystemCount;
                        continue;
                    }
                }
				bParticleSystemEnd = activeParticleSystemCount <= 0;
            }
			else
			{
				bParticleSystemEnd = true;
			}
            
            if( 
				gameObject == null 
				|| !gameObject.activeSelf
				|| (bAnimationEnd && bAnimatorEnd && bXffectEnd && bParticleSystemEnd) 
			  )
            {
                // notify defaults to true, so a natural end fires onFinish.
                if(m_playOnce)
                { 
                    ChangeState(VFXState.Finished);
                }
                else
                {
                    ChangeState(VFXState.Stoped);
                }
            }
        }
	}

    /// <summary>
    /// Only the first Animation and Animator found are kept. Each other array resets to null when
    /// nothing is found, and PS_InitOriInfo then rebuilds the info array.
    /// </summary>
    public override void CacheComponents()
    {
        base.CacheComponents();
        if (m_transform != null)
        {
            Animation[] anim = UnityUtils.GetComponentsInChildren<Animation>(m_transform);
            if( anim != null && anim.Length > 0 )
            {
                m_animation = anim[0]; 
            }

            Animator[] animator = UnityUtils.GetComponentsInChildren<Animator>(m_transform);
            if( animator != null && animator.Length > 0)
            {
                m_animator = animator[0]; 
            }

            m_renderers = null;
            Renderer[] renderers = UnityUtils.GetComponentsInChildren<Renderer>(m_transform);
            if (renderers != null && renderers.Length > 0)
            {
                m_renderers = renderers;
            }

            m_particleSystems = null;
            m_particleSystemsInfo = null;
            ParticleSystem[] pss = UnityUtils.GetComponentsInChildren<ParticleSystem>(m_transform);
            if (pss.Length > 0)
            {
                m_particleSystems = pss;
            }

            m_trailRenderers = null;
            TrailRenderer[] trs = UnityUtils.GetComponentsInChildren<TrailRenderer>(m_transform);
            if (trs != null && trs.Length > 0)
            {
                m_trailRenderers = trs;
            }
        }
        PS_InitOriInfo();
    }

    /// <summary>
    /// Empty, so levelOfDetail keeps its current value instead of the base reset to 3.
    /// </summary>
    public override void SetLODAutomatically()
    {
    }

    /// <summary>
    /// Re-applies speed, size and gravity from the originals times the cached lossy scale, for
    /// active systems only. Y velocity and simulation speed are left unchanged. Returns true
    /// whenever systems exist, so ResetScale keeps the component enabled.
    /// </summary>
    protected override bool OnUpdateScale()
    {
        if (m_particleSystems != null && m_particleSystems.Length > 0)
        {
            float scaleFactor = m_transformScale;
            for (int i = 0; i < m_particleSystems.Length; ++i)
            {
                ParticleSystem ps = m_particleSystems[i];
                if (ps != null && ps.gameObject.activeSelf)
                {
                    ParticleSystem.MainModule psMainModule = ps.main;
                    psMainModule.startSpeedMultiplier = m_particleSystemsInfo[i].startSpeed * scaleFactor;
                    psMainModule.startSizeMultiplier = m_particleSystemsInfo[i].startSize * scaleFactor;
                    psMainModule.gravityModifierMultiplier = m_particleSystemsInfo[i].gravityModifier * scaleFactor;

                    // Clears particles already emitted at the old scale when the system is still
                    // emitting. Example: a 5 second start lifetime exceeds the 2 second limit,
                    // while shorter lifetimes are left to expire.
                    if (psMainModule.startLifetimeMultiplier > _MaxStartLifetimeToClear)
                    {
                        if (ps.emission.enabled && !ps.isStopped)
                        {
                            ps.Clear(false);
                        }
                    }
                }
            }
            return true;
        }
        return false;
    }
}
