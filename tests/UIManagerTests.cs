/*
 * Tests UIManager's scene handling: opening, closing and sorting panels by group and by sibling
 * order, sending pointer events from the top panel down, and mapping screen points to UI space.
 * Low and Top are test panels that reuse SysInfoPanel's prefab in the POP and FLOAT groups. They
 * log their pointer handlers into the shared events list, so the order of the calls can be
 * checked.
 */
using System.Collections.Generic;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class UIManagerTests
{
    static readonly List<string> events = new List<string>();

    class Low : UIScene
    {
        public override string PrefabPath { get { return "UIPanel/SysInfoPanel"; } }
        public override SceneGroup Group { get { return SceneGroup.POP; } }
        protected override void OnPointerUp(PointerEventData e) { events.Add("low"); }
        protected override void OnDrag(PointerEventData e) { events.Add("low drag"); }
    }

    class Top : UIScene
    {
        /// <summary>
        /// Static, so each test sets it before sending events.
        /// </summary>
        public static bool interrupt;
        public override string PrefabPath { get { return "UIPanel/SysInfoPanel"; } }
        public override SceneGroup Group { get { return SceneGroup.FLOAT; } }
        public override bool InterruptEvent { get { return interrupt; } }
        protected override void OnPointerUp(PointerEventData e) { events.Add("top"); }
        protected override void OnDrag(PointerEventData e) { events.Add("top drag"); }
    }

    static int Order(UIScene scene) { return scene.canvas.sortingOrder; }

    [Fact]
    public void ScenesOpenCloseAndSortByGroupAndSibling()
    {
        GameRun.Boot();
        var ui = UIManager.Instance;
        var logo = ui.FindScene<LogoPanel>();
        Assert.Same(logo, ui.FindOrOpenScene<LogoPanel>());
        var info = ui.FindOrOpenScene<SysInfoPanel>();
        // Logo and SysInfo are both in FLOAT, and the later one sorts 50 higher, at 3050 over
        // 3000.
        Assert.Equal(3000, Order(logo));
        Assert.Equal(3050, Order(info));
        Assert.Same(ui.GetGroupRoot(SceneGroup.FLOAT), info._rootTransform.parent);
        Assert.Equal(2, ui.CountInGroup(SceneGroup.FLOAT));

        // Reopening Logo moves it to the top of its group, so the two orders swap.
        ui.FindOrOpenScene<LogoPanel>();
        Assert.Equal(3050, Order(logo));
        Assert.Equal(3000, Order(info));

        ui.CloseScene<SysInfoPanel>();
        Assert.Null(ui.FindScene<SysInfoPanel>());
        // A closed scene is kept, and reopening returns the same instance.
        Assert.Same(info, ui.FindOrOpenScene<SysInfoPanel>());
        var setting = ui.FindOrOpenScene<SettingPanel>();
        Assert.Equal(1000, Order(setting));

        // CloseAllExcept keeps only Logo in FLOAT and leaves Setting open. CloseScene with groups
        // then closes everything in them and marks Logo HasClosed.
        ui.CloseAllExcept<LogoPanel>(SceneGroup.FLOAT);
        Assert.Equal(1, ui.CountInGroup(SceneGroup.FLOAT));
        Assert.NotNull(ui.FindScene<SettingPanel>());
        ui.CloseScene(SceneGroup.MAIN, SceneGroup.FLOAT);
        Assert.Null(ui.FindScene<LogoPanel>());
        Assert.Null(ui.FindScene<SettingPanel>());
        Assert.True(logo.HasClosed);

        ConfirmPanel.OpenWith("x", null);
        ui.FindOrOpenScene<SysInfoPanel>(true, false);
        ui.CloseAll();
        Assert.Equal(0, ui.CountInGroup(SceneGroup.POP) + ui.CountInGroup(SceneGroup.FLOAT));
        // CloseAll empties POP and FLOAT, and Logo then opens as a new instance, so CloseAll does
        // not keep scenes for reopening.
        Assert.NotSame(logo, ui.FindOrOpenScene<LogoPanel>());
    }

    [Fact]
    public void PointerEventsGoFromTheTopUntilAPanelInterrupts()
    {
        GameRun.Boot();
        var ui = UIManager.Instance;
        ui.CloseAll();
        ui.FindOrOpenScene<Low>();
        ui.FindOrOpenScene<Top>();
        var target = new GameObject("target");

        events.Clear();
        Top.interrupt = false;
        // Without an interrupt, pointer-up reaches Top and then Low and records the entered object
        // as the last click. The next frame clears it.
        ui.OnPointerUp(new PointerEventData(null) { eligibleForClick = true, pointerEnter = target });
        Assert.Equal(new[] { "top", "low" }, events);
        Assert.Same(target, ui.lastClickGameObject);
        Engine.Frame(0.05f);
        Assert.Null(ui.lastClickGameObject);

        events.Clear();
        Top.interrupt = true;
        // With Top interrupting, Low receives neither event. A dragging pointer-up records no last
        // click.
        ui.OnPointerUp(new PointerEventData(null) { eligibleForClick = true, dragging = true, pointerEnter = target });
        ui.OnDrag(new PointerEventData(null));
        Assert.Equal(new[] { "top", "top drag" }, events);
        Assert.Null(ui.lastClickGameObject);
    }

    [Fact]
    public void ScreenPointsMapToUISpace()
    {
        GameRun.Boot();
        var ui = UIManager.Instance;
        // Screen points map into a 1080 by 1920 space centred on its origin. Screen (540, 960)
        // becomes (0, 0), and (0, 1920) becomes (-540, 960).
        Assert.Equal(new Vector2(0, 0), ui.ScreenToUIPoint(new Vector2(540, 960)));
        Assert.Equal(new Vector2(-540, 960), ui.ScreenToUIPoint(new Vector2(0, 1920)));
        var logo = ui.FindScene<LogoPanel>()._rootTransform;
        var rect = ui.GetRectInRoot(logo);
        // The logo root covers the whole space, from (-540, -960) with size 1080 by 1920.
        Assert.Equal(new Vector2(-540, -960), rect.position);
        Assert.Equal(new Vector2(1080, 1920), rect.size);
    }
}
