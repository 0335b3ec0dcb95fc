/*
 * Loads effect prefabs from Resources, attaches the requested effect component, registers each
 * instance in a list and, each Update, ticks live effects and destroys those that have finished.
 * Update also samples the frame rate every second and nudges a count limit between a minimum and a
 * maximum. Effects are looked up by id, and an id is regenerated when a new instance collides with
 * a registered one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// 特效管理器
/// 可以预先加载特效资源，可以直接获取特效，可以同时获取10组特效，特效会自动播放和销毁
/// </summary>

public sealed class VFXManager : Singleton<VFXManager> {

	public const int DefaultMaxVFXNum_Min = 10;
	public const int DefaultMaxVFXNum_Max = 16;
	public const float DefaultFPSInterval = 1f; // 检查帧率变化时间
	public const int DefaultVFXPoolCullAbove = 4; // 可缓存的特效对象，每一个特效对象缓存数量
	public const string Root = "VFX";
	public const string SecondaryRoot = "Prefab";
	public const string Empty_VFXffect = "Default/PlaceHolder/PlaceHolder_VFXffect";
	public const string Empty_VFXMissile = "Default/PlaceHolder/PlaceHolder_VFXMissile";
	public const string Empty_VFXEffectTraction = "Default/PlaceHolder/PlaceHolder_VFXEffectTraction";
	private List<VFXBase> listVFX = new List<VFXBase>(); // 用于管理屏幕上的所有特效

	// FPS 变化相关
	private int m_frameCount;
	private int m_countLimitMin = DefaultMaxVFXNum_Min;
	private int m_countLimitMax = DefaultMaxVFXNum_Max;
	/// <summary>
	/// Starts between the defaults 10 and 16 and moves by one per FPS sample within the current
	/// bounds.
	/// </summary>
	private int m_countLimit = 13; // 当前特效显示数量最大值
	private float m_fpsCheckInterval = DefaultFPSInterval; // 检查FPS值间隔时间
	private float m_fps = 30;

    public int countLimitMax
    {
        get { return m_countLimitMax; }
        // A negative value falls back to 16, and the bounds are reordered so min never exceeds
        // max: setting 5 gives min 5 and max 10.
        set
        {
            m_countLimitMax = value >= 0 ? value : DefaultMaxVFXNum_Max;
            int min = Math.Min(m_countLimitMin, m_countLimitMax);
            int max = Math.Max(m_countLimitMin, m_countLimitMax);
            m_countLimitMin = min;
            m_countLimitMax = max;
        }
    }
	#region LoadRes
    /// <summary>
    /// Returns null when the prefab is missing or no component could be obtained; on success the
    /// instance is registered before it is returned.
    /// </summary>
    public T LoadVFXSync<T>(string prefabPath, bool needAddRootPath = true) where T : VFXBase
    {
        Transform prefab = LoadPrefab(prefabPath, needAddRootPath, typeof(T));
        if (prefab != null)
        {
            T vfx = Require<T>(prefab.gameObject);
            if (vfx != null)
            {
                EnCache(vfx);
                return vfx;
            }
        }
        return null;
    }
	#endregion

	private Transform LoadPrefab(string prefabPath, bool withPathRoot = true, Type type = null)
	{
        GameObject go = Resources.Load(prefabPath) as GameObject;
        return go == null ? null : ((GameObject)Object.Instantiate(go)).transform;
	}

	#region LOD
	private void LODUpdate(float deltaTime)
	{
		if (m_fpsCheckInterval > 0f)
		{
			m_frameCount++;
			m_fpsCheckInterval -= deltaTime;
			if (m_fpsCheckInterval <= 0f)
			{
				// The interval has gone slightly negative, so t is the real elapsed time: 32
				// frames with -0.02 left give t 1.02 and about 31.4 fps, above 30, so the limit
				// rises by one.
				float t = 1f - m_fpsCheckInterval; // 跟1秒会有误差
				m_fps = m_frameCount / t;
				m_fpsCheckInterval = DefaultFPSInterval;
				m_frameCount = 0;

				if (m_fps > 30) // 帧率正常即可以增加特效数
				{
					m_countLimit++;
				}
				else
				{
					m_countLimit--; // 特效不够快降低LOD值
				}
				m_countLimit = Mathf.Clamp(m_countLimit, m_countLimitMin, m_countLimitMax);
			}
		}
	}
	#endregion

	#region Update & Control
	/// <summary>
	/// Needs a caller each frame; null entries, including destroyed components, are dropped from
	/// the list.
	/// </summary>
	public void Update(float deltaTime)
	{
		LODUpdate(deltaTime);
		for (int i = 0; i < listVFX.Count; i++)
		{
			VFXBase _v = listVFX[i];
            if (_v != null)
            {
                _v.Tick(deltaTime);
            }
            else
            {
                listVFX.RemoveAt(i);
                i--;
            }
			
			// 播完该销毁就销毁（无论是否手动播放）
            if (_v != null && _v.state == VFXState.Finished)
			{
				// Unload removes the entry from the list and destroys its object at the end of the
				// frame.
				Unload(_v);
				i--;
			}
		}
	}
	#endregion

	#region Handle List
	/// <summary>
	/// Linear search by id; returns null when no registered effect has it.
	/// </summary>
	public VFXBase Get(uint id)
	{
		for (int i = 0; i < listVFX.Count; i++)
		{
			if (listVFX[i].id == id)
				return listVFX[i];
		}
		return null;
	}

	/// <summary>
	/// Reuses an existing component of type T; otherwise, when T is a subclass, other VFXBase
	/// components are destroyed first, then T is added, told it spawned and made to cache its
	/// components.
	/// </summary>
	private static T Require<T>(GameObject go) where T : VFXBase
	{
		T vfx = go.GetComponent<T>();
		if (vfx == null)
		{
			if (typeof(T) != typeof(VFXBase)) // Check Other
			{
				VFXBase[] oldVFX = go.GetComponents<VFXBase>();
				Array.ForEach(oldVFX, (VFXBase o) => { Object.Destroy(o); });
			}

			vfx = go.AddComponent<T>();
			vfx.OnSpawned();
			vfx.CacheComponents(); // 有些VFX（Missile）需要挂载在故意留出来的空物体上（用于放置在场景中任意的位置），需要位置信息，所以需要提前缓存
		}
		return vfx;
	}

	#region 基础特效播放
	/// <summary>
	/// Returns VFXBase.InvalidId when loading fails; otherwise the effect is parented, its world
	/// scale reset, placed by anchored position, scaled by scaleSize times its local x scale, and
	/// played.
	/// </summary>
	public uint PlayAt(string prefabPath, Transform parent, Vector3 position, int layer = 0, float speedScale = 1f, float scaleSize = 1f)
	{
		uint vfxID = VFXBase.InvalidId;
		VFXffect vfxeffect = LoadVFXSync<VFXffect>(prefabPath);
		if (vfxeffect != null)
		{
			vfxID = vfxeffect.id;
			if (vfxeffect.gameObject.layer != layer)
			{
				UnityUtils.SetLayerRecursively(vfxeffect.transform, layer, true);
			}

			vfxeffect.transform.SetParent(parent);
			UnityUtils.ResetLossyScale(vfxeffect.transform);
			(vfxeffect.transform as RectTransform).anchoredPosition3D = position;
			vfxeffect.SetScaleSize(scaleSize * vfxeffect.transform.localScale.x);
			vfxeffect.SetSpeedScale(speedScale);

            vfxeffect.Play(true, true, true);
		}

		return vfxID;
	}
	#endregion
	#endregion

	#region Sync
	public T LoadVFXSync<T>(string prefabPath) where T : VFXBase
	{
		var prefab = Resources.Load(prefabPath);
		GameObject go = prefab == null ? null : Object.Instantiate(prefab) as GameObject;
		if (go != null)
		{
            T vfx = Require<T>(go);
			if (vfx != null)
			{
				EnCache(vfx);
				return vfx;
			}
		}
		return null;
	}
	#endregion

	#region Handle Cache
	private void EnCache(VFXBase vfx)
	{
		// A duplicate id gets a new one before the effect is added, so Get finds distinct entries.
		if (Get(vfx.id) != null) // 同实例不可添加，如预制件预加载成同实例
		{
			vfx.ReGenInstId();
		}
		listVFX.Add(vfx);
	}

	/// <summary>
	/// 完全销毁特效
	/// </summary>
	/// <returns><c>true</c>, if unload was seted, <c>false</c> otherwise.</returns>
	public bool Unload(uint vfxId)
	{
		// The entry stays in the list here; Update destroys it once its state reads Finished. An
		// unknown id returns false.
		VFXBase vfx = Get(vfxId);
		if (vfx != null)
		{
			vfx.Finish(true);
			if (vfx.transform != null)
			{
				vfx.transform.parent = null;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Removes the effect from the list if present and destroys its whole object; null is ignored.
	/// </summary>
	public void Unload(VFXBase vfx)
	{
		if (vfx != null)
		{
			if (listVFX.Contains(vfx))
			{
				listVFX.Remove(vfx);
			}
			Object.Destroy(vfx.gameObject);
		}
	}
	#endregion
}
