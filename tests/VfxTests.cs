/*
 * Tests the PelroTo VFX code: VFXManager playing, ticking and unloading effects by id, its effect
 * limit that follows the frame rate, BindVFXContainer's bound and placed effects, ModelInfoCache's
 * clamped settings and particle scaling, and BallDrawer's mesh and spring-back. Most tests restart
 * the engine with Fresh and use VFXManager.Instance through Vm. The limit test builds its own
 * VFXManager and reads the private m_countLimit by reflection. Effects are handled by uint ids,
 * and a path that can't be played gives 0.
 */
using System.Collections.Generic;
using PelroTo;
using PelroTo.VFX;
using UnityEngine;
using Xunit;

public class VfxTests
{
    static VFXManager Vm { get { return VFXManager.Instance; } }

    static void Fresh()
    {
        Engine.Quit();
        Engine.Setup(GameRun.Assets, GameRun.NewDataDir());
    }

    [Fact]
    public void AnEffectPlaysUnderItsParentAndIsDestroyedOnceUnloaded()
    {
        Fresh();
        var parent = new GameObject("parent");
        parent.AddComponent<RectTransform>();
        // As the asserts show, PlayAt's extra arguments put the particle system on layer 3 and
        // give it a simulation speed of 2. The position becomes the anchored position under the
        // RectTransform parent.
        uint id = Vm.PlayAt(VFXManager.Empty_VFXffect, parent.transform, new Vector3(10, 20, 0), 3, 2f, 1f);
        var vfx = (VFXffect)Vm.Get(id);
        Assert.Same(parent.transform, vfx.transform.parent);
        Assert.Equal(new Vector3(10, 20, 0), ((RectTransform)vfx.transform).anchoredPosition3D);
        var ps = vfx.GetComponentsInChildren<ParticleSystem>()[0];
        Assert.Equal(3, ps.gameObject.layer);
        Assert.True(ps.isPlaying);
        Assert.Equal(2f, ps.main.simulationSpeed);
        Assert.Equal(VFXState.Playing, vfx.state);

        // One manager update of 0.1 s advances the effect's time by 0.1.
        Vm.Update(0.1f);
        Assert.Equal(0.1f, vfx.time, 4);
        // Unload marks the effect Finished at once. The object is gone only after the next update
        // and a frame, and then Get returns null.
        Assert.True(Vm.Unload(id));
        Assert.Equal(VFXState.Finished, vfx.state);
        Vm.Update(0.1f);
        Engine.Frame(0.05f);
        Assert.Null(Vm.Get(id));
        Assert.True(vfx == null);
        // An unknown path gives id 0.
        Assert.Equal(0u, Vm.PlayAt("Default/PlaceHolder/None", parent.transform, Vector3.zero));
    }

    [Fact]
    public void AnAnimatorEffectRestartsItsStateWhenPlayedAgain()
    {
        Fresh();
        var go = new GameObject("anim");
        go.AddComponent<Animator>();
        var vfx = go.AddComponent<VFXffect>();
        // No manager spawned this effect, so OnSpawned and CacheComponents are called by hand
        // before Play.
        vfx.OnSpawned();
        vfx.CacheComponents();
        Assert.True(vfx.Play(false));
        // After 1.1 s of frames, one Tick moves the effect to Stoped. Playing again returns it to
        // Playing.
        GameRun.Frames(1.1f);
        vfx.Tick(0.05f);
        Assert.Equal(VFXState.Stoped, vfx.state);
        Assert.True(vfx.Play(false));
        Assert.Equal(VFXState.Playing, vfx.state);
    }

    static int Limit(VFXManager vm)
    {
        return (int)typeof(VFXManager).GetField("m_countLimit", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(vm);
    }

    /// <summary>
    /// Runs fps + 1 updates of 1/fps seconds, just over one second of manager time.
    /// </summary>
    static void Second(VFXManager vm, int fps)
    {
        for (int i = 0; i <= fps; i++) vm.Update(1f / fps);
    }

    [Fact]
    public void TheEffectLimitFollowsTheFrameRateWithinItsBounds()
    {
        var vm = new VFXManager();
        Second(vm, 60);
        // At 60 fps the limit settles at 14. One second at 10 fps lowers it by one, to 13, and
        // three seconds at 60 fps with a maximum of 14 bring it back to 14.
        Assert.Equal(14, Limit(vm));
        Second(vm, 10);
        Assert.Equal(13, Limit(vm));
        vm.countLimitMax = 14;
        for (int i = 0; i < 3; i++) Second(vm, 60);
        Assert.Equal(14, Limit(vm));
        // countLimitMax turns 5 into 10, and that 10 then caps the limit even at 60 fps.
        vm.countLimitMax = 5;
        Assert.Equal(10, vm.countLimitMax);
        Second(vm, 60);
        Assert.Equal(10, Limit(vm));
    }

    [Fact]
    public void AContainerPlaysBindsSeparatesAndStopsItsEffects()
    {
        Fresh();
        var owner = new GameObject("owner");
        owner.transform.position = new Vector3(1, 2, 3);
        var c = new BindVFXContainer();
        c.Bind(owner.transform);

        uint bound;
        // The bound play with layer 2, speed 1.5 and scale 2 is parented to the owner. The unbound
        // play has no parent but starts at the owner's world position.
        var vfx = c.Play<VFXffect>(VFXManager.Empty_VFXffect, out bound, true, null, 2, 1.5f, 2f);
        Assert.Same(owner.transform, vfx.transform.parent);
        Assert.Equal(2, vfx.gameObject.layer);
        Assert.Equal(1.5f, vfx.speedScale);
        Assert.Equal(Vector3.one * 2, vfx.transform.localScale);
        uint placed = c.Play(VFXManager.Empty_VFXffect);
        Assert.Null(Vm.Get(placed).transform.parent);
        Assert.Equal(new Vector3(1, 2, 3), Vm.Get(placed).transform.position);
        Assert.True(c.HasId(bound) && c.HasId(placed));

        // SeparateAllBindedVFXIds hands back the bound ids and drops them from the container,
        // leaving the effect under the owner. OwnId takes an id back in.
        Assert.Equal(new List<uint> { bound }, c.SeparateAllBindedVFXIds());
        Assert.False(c.HasId(bound));
        Assert.True(c.OwnId(bound, true));
        Assert.Same(owner.transform, Vm.Get(bound).transform.parent);
        // SeparateBindedVFXId unparents the effect and releases its id.
        Assert.True(c.SeparateBindedVFXId(bound));
        Assert.Null(Vm.Get(bound).transform.parent);
        Assert.False(c.HasId(bound));

        c.OwnId(bound, true);
        // StopAllBinded touches only bound ids. Stop then ends the placed effect and marks it
        // Finished.
        c.StopAllBinded();
        Assert.False(c.HasId(bound));
        Assert.True(c.HasId(placed));
        Assert.True(c.Stop(placed));
        Assert.False(c.HasId(placed));
        Assert.Equal(VFXState.Finished, Vm.Get(placed).state);

        // Binding to a new owner finishes what was bound to the old one, and Update then reports
        // 0.
        uint again = c.Play(VFXManager.Empty_VFXffect, true);
        c.Bind(new GameObject("other").transform);
        Assert.Equal(VFXState.Finished, Vm.Get(again).state);
        Assert.Equal(0, c.Update());
    }

    [Fact]
    public void SetVFXIdsKeepsEffectsUnderTheOwnerAndHandsBackTheRest()
    {
        Fresh();
        var oldOwner = new GameObject("old");
        var slot = new GameObject("slot");
        slot.transform.parent = oldOwner.transform;
        var owner = new GameObject("new");
        new GameObject("slot").transform.parent = owner.transform;
        var c = new BindVFXContainer();
        c.Bind(owner.transform);

        uint under = Vm.PlayAt(VFXManager.Empty_VFXffect, slot.transform, Vector3.zero);
        uint elsewhere = Vm.PlayAt(VFXManager.Empty_VFXffect, null, Vector3.zero);
        var remains = new List<uint>();
        // The effect under the old owner's slot moves to the slot of the same name under the new
        // owner. The effect placed elsewhere comes back in remains and is finished, leaving Update
        // at 1.
        c.SetVFXIds(oldOwner.transform, new List<uint> { under, elsewhere }, remains);
        Assert.True(c.HasId(under));
        Assert.Same(owner.transform.Find("slot"), Vm.Get(under).transform.parent);
        Assert.Equal(new List<uint> { elsewhere }, remains);
        Assert.Equal(VFXState.Finished, Vm.Get(elsewhere).state);
        Assert.Equal(1, c.Update());
    }

    [Fact]
    public void ModelInfoCacheClampsItsLevelsAndScalesItsParticles()
    {
        // modelVfxLOD starts at 2 and is clamped to 1 through 3. particleDensity is clamped to 0
        // through 1. Both are static, so they are set back for later tests.
        Assert.Equal(2, ModelInfoCache.modelVfxLOD);
        ModelInfoCache.modelVfxLOD = 5;
        Assert.Equal(3, ModelInfoCache.modelVfxLOD);
        ModelInfoCache.modelVfxLOD = 0;
        Assert.Equal(1, ModelInfoCache.modelVfxLOD);
        ModelInfoCache.modelVfxLOD = 2;
        ModelInfoCache.particleDensity = 2;
        Assert.Equal(1f, ModelInfoCache.particleDensity);
        ModelInfoCache.particleDensity = -1;
        Assert.Equal(0f, ModelInfoCache.particleDensity);
        ModelInfoCache.particleDensity = 1;

        Fresh();
        var model = new GameObject("model");
        var mic = model.AddComponent<ModelInfoCache>();
        // A new ModelInfoCache starts disabled, and Reset enables it.
        Assert.False(mic.enabled);
        var ps = new GameObject("ps").AddComponent<ParticleSystem>();
        var body = new GameObject("body").AddComponent<MeshRenderer>();
        var col = new GameObject("col").AddComponent<Collider>();
        ps.transform.parent = body.transform.parent = col.transform.parent = model.transform;
        mic.m_particleSystems = new[] { ps };
        mic.m_mainRenderers = new Renderer[] { body };
        mic.m_collider = col;
        mic.m_particleSystemsInfo = new[] { new ModelInfoCache.OriPSInfo { startSpeed = 2, startSize = 3, gravityModifier = 4, velocity_y = 5 } };

        // SetMainLayer moves the model and all its parts. SetRenderersLayer leaves the collider on
        // the old layer.
        mic.SetMainLayer(4);
        Assert.Equal(new[] { 4, 4, 4, 4 }, new[] { model.layer, ps.gameObject.layer, body.gameObject.layer, col.gameObject.layer });
        mic.SetRenderersLayer(6);
        Assert.Equal(new[] { 6, 6, 6, 4 }, new[] { model.layer, ps.gameObject.layer, body.gameObject.layer, col.gameObject.layer });
        mic.EnableAllRenderers(false);
        Assert.False(body.enabled);

        // Reset restores the stored particle values. After a frame at scale 2 each value is
        // doubled, so startSpeed goes from 2 to 4.
        mic.Reset();
        Assert.True(mic.enabled);
        Assert.Equal(new[] { 2f, 3f, 4f, 5f }, new[] { ps.startSpeed, ps.startSize, ps.gravityModifier, ps.yVelocity });
        model.transform.localScale = Vector3.one * 2;
        Engine.Frame(0.05f);
        Assert.Equal(new[] { 4f, 6f, 8f, 10f }, new[] { ps.startSpeed, ps.startSize, ps.gravityModifier, ps.yVelocity });
    }

    [Fact]
    public void BallDrawerBuildsItsMeshAndSpringsBack()
    {
        Fresh();
        var cam = new GameObject("Main Camera");
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        var ball = new GameObject("ball").AddComponent<BallDrawer>();
        // Starting at 0.5, yabianxishu moves toward 1 by 0.1 in each 0.05 s frame: 0.6 after one
        // frame and 1 after four more. From 1.5 it drops to 1.4.
        ball.yabianxishu = 0.5f;
        Engine.Frame(0.05f);
        var mesh = ball.GetComponent<MeshFilter>().mesh;
        Assert.Equal("Ball", ball.GetComponent<MeshRenderer>().material.name);
        // The mesh is a fan of 360 / 3 = 120 triangles. The first is 0, 2, 1, and the last, 0, 1,
        // 120, closes back on vertex 1.
        Assert.Equal(360, mesh.triangles.Length);
        Assert.Equal(new[] { 0, 2, 1 }, new[] { mesh.triangles[0], mesh.triangles[1], mesh.triangles[2] });
        Assert.Equal(new[] { 0, 1, 120 }, new[] { mesh.triangles[357], mesh.triangles[358], mesh.triangles[359] });
        Assert.Equal(0.6f, ball.yabianxishu, 4);
        // At a factor of 0.6, vertex 1 is at y 1.4 * 0.6 and vertex 31 at x -0.6 * 0.6.
        Assert.Equal(new Vector3(0, 1.4f * 0.6f, 0), mesh.vertices[1]);
        Assert.Equal(new Vector3(-0.6f * 0.6f, 0, 0), mesh.vertices[31]);

        for (int i = 0; i < 4; i++) Engine.Frame(0.05f);
        Assert.Equal(1f, ball.yabianxishu);
        ball.xuanzhuan = 90;
        ball.yabianxishu = 1.5f;
        Engine.Frame(0.05f);
        Assert.Equal(1.4f, ball.yabianxishu, 4);
        // With xuanzhuan at 90 and the factor at 1.4, vertex 31 moves to x (2 - 1.4) * 0.6 = 0.36.
        Assert.Equal(new Vector3((2 - 1.4f) * 0.6f, 0, 0), mesh.vertices[31]);
    }
}
