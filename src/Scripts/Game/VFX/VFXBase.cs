/*
 * Gives pooled effects a shared lifecycle: OnSpawned and OnDespawned move an instance between
 * Invalid and New and set its instance id. Subclasses drive Playing, Stoped and Finished through
 * ChangeState. A cached lossy x scale triggers OnUpdateScale whenever it changes.
 */
using System;
using UnityEngine;

public enum VFXState
{
	Invalid,
    New,
    Playing,
    Stoped,
    Finished,
};


public abstract class VFXBase : MonoBehaviour
{
    public const int InvalidId = 0;
	public const float MaxLifeTime = 30f;

    [SerializeField]
	protected Transform m_transform = null;
    protected float m_time = 0f;
    protected VFXState m_state = VFXState.Invalid;
    protected uint m_instId = 0;
    protected System.Action<VFXBase> m_onFinish = null;

    public Transform transform { get { return m_transform; } } 
    public float time { get { return m_time; } }
    public float speedScale { get { return m_speedScale; } }
    public float scaleSize { get { return m_scaleSize; } }

    public uint id { get { return m_instId; } }
    public VFXState state { get { return m_state; } }
	public System.Action<VFXBase> onFinish { get{ return m_onFinish;} set{ m_onFinish = value; } }

	public abstract bool Play(bool playOnce = true, bool notify = true, bool tickNow = true);
	public abstract bool Stop(bool notify = true);
    public abstract bool Finish(bool notify = true);

    protected bool m_playOnce = true;
    protected float m_speedScale = 1f;
    protected float m_scaleSize = 1f;
    protected float m_transformScale = 1f;
    protected int m_vfxLOD = 3;

    public void ReGenInstId()
    {
        // All effects share one static counter that starts at 1, so InvalidId is not handed out
        // until the uint wraps.
        m_instId = ++_InstanceIdGen;
    }

    private static uint _InstanceIdGen = 0;

    public int levelOfDetail {
        get
        {
            return m_vfxLOD;
        }
        set
        {
            m_vfxLOD = value;
        }
    }

    /// <summary>
    /// Returns whether the state changed. onFinish fires only on an actual transition into Finished
    /// with notify set, so a repeated Finished call does not notify again.
    /// </summary>
    protected bool ChangeState(VFXState state, bool notify = true) 
	{
		if (m_state != state) 
		{
			m_state = state;
			if (m_state == VFXState.Finished && notify && m_onFinish != null) 
			{
				m_onFinish(this);
			}
			return true;
		}
		return false;
    }

    void Awake()
    {
        if (m_transform == null)
        {
            m_transform = GetComponent<Transform>();
        }
    }


	public virtual void CacheComponents()
    {
        if (m_transform == null) 
		{
			m_transform = GetComponent<Transform>();
		}
    }

    /// <summary>
    /// Skipped when already New. Re-enabling runs OnEnable and ResetScale, and the else branch
    /// calls ResetScale directly, so scale is resynced exactly once either way.
    /// </summary>
    public void OnSpawned()
    {
        if(m_state != VFXState.New)
        {
            m_time = 0;
            m_onFinish = null;
            m_state = VFXState.New;
            m_playOnce = true;
            m_instId = ++_InstanceIdGen;
            if (!enabled)
            {
                enabled = true;
            }
            else
            {
                ResetScale(); 
            }
            if (!OnCreate())
            {
                Debug.LogError("Create VFX failed!");
            }
        }
    }

    internal void OnDespawned()
    {
        if (m_state != VFXState.Invalid)
        {
            OnRelease();
            m_instId = InvalidId;
            m_onFinish = null;
            m_state = VFXState.Invalid;
        }
    }

    protected virtual bool OnCreate()
    {
        return true;
    }

    protected virtual void OnRelease()
    {
    }

	public virtual void Tick(float deltaTime) 
	{
        m_time += deltaTime;
	}

    public virtual void SetSpeedScale(float f)
    {
        m_speedScale = f;
    }
    public virtual void SetScaleSize(float f)
    {
        m_scaleSize = f;
    }

    public virtual void SetLODAutomatically()
    {
        levelOfDetail = 3;
    }

	public void SetLookAt(Vector3 tagPos)
	{
		// Matching positions are skipped so LookRotation never receives a zero vector.
		if (m_transform == null || m_transform.position == tagPos)
			return;
		
        m_transform.rotation = Quaternion.LookRotation(tagPos - m_transform.position);
	}

    private void OnEnable()
    {
        ResetScale();
    }

    /// <summary>
    /// Rescales only when the lossy x scale moved by more than 0.0001.
    /// </summary>
    public void Update()
    {
        _UpdateScale(false);
    }

    /// <summary>
    /// When the subclass reports nothing to scale, the component disables itself and Update stops
    /// running.
    /// </summary>
    public void ResetScale()
    {
        if (!_UpdateScale(true))
        {
            this.enabled = false;
        }
    }

    protected bool _UpdateScale(bool force = false)
    {
        float s = m_transform.lossyScale.x;
        if (force || Mathf.Abs(m_transformScale - s) > 0.0001f)
        {
            m_transformScale = s;
            return OnUpdateScale();
        }
        return true;
    }

    protected virtual bool OnUpdateScale()
    {
        return false;
    }
}
