/*
 * Exercises `UIMgr`'s panel handling through a panel loader that loads each panel's scene
 * additively. Each test's constructor registers the scene names for the panel types used and adds
 * the loader, which registers itself with `UIMgr` when it is enabled. The loader hands a panel to
 * its waiters once `UIMgr` can find it, and `Goto` relies on three frames being enough to load a
 * panel and enter it. Later tests cover layers replacing one another, a fullscreen panel hiding
 * the HUD, the confirmation popup, escape, the lock and the loading panel's delay, a startup
 * sequence, and the command queue's timing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
	public class UiFrameworkTests : EngineTest
	{
		// Loads a panel's scene (named after the panel) the way the game's panel loader does, and hands the panel over once it is there.
		sealed class ScenePanelLoader : MonoBehaviour, IPanelLoader
		{
			/// <summary>
			/// Callbacks waiting for each panel type; a key's presence is also what `IsLoading`
			/// reports, from the first request until the panel is found.
			/// </summary>
			readonly Dictionary<Type, List<Action<UIPanel>>> _waiting = new Dictionary<Type, List<Action<UIPanel>>>();

			sealed class Future : IPanelFuture
			{
				public ScenePanelLoader loader;
				public Type type;

				/// <summary>
				/// Loaded as soon as `UIMgr` can find the panel, whether or not it has entered.
				/// </summary>
				public bool IsLoaded
				{
					get { return UIMgr.Instance.FindPanel(type) != null; }
				}

				public void Then(Action<UIPanel> onReady)
				{
					if (IsLoaded)
					{
						onReady(UIMgr.Instance.FindPanel(type));
					}
					else
					{
						// Relies on `LoadPanel` having added the type's entry before it created
						// this future.
						loader._waiting[type].Add(onReady);
					}
				}
			}

			void OnEnable()
			{
				UIMgr.Instance.RegisterPanelLoader(this);
			}

			void Update()
			{
				// Iterates over a copy of the keys because entries are removed inside the loop.
				foreach (var type in new List<Type>(_waiting.Keys))
				{
					var panel = UIMgr.Instance.FindPanel(type);
					if (panel != null)
					{
						var callbacks = _waiting[type];
						// The entry is removed before the callbacks run, so the type no longer
						// counts as loading while they run.
						_waiting.Remove(type);
						callbacks.ForEach(c => c(panel));
					}
				}
			}

			public bool IsLoading(Type panelType)
			{
				return _waiting.ContainsKey(panelType);
			}

			public bool CanLoad(Type panelType)
			{
				return SceneTable.Contains(panelType.Name);
			}

			public IPanelFuture LoadPanel(Type panelType)
			{
				// Repeated requests for a type share one scene load; each request still gets its
				// own future.
				if (!_waiting.ContainsKey(panelType))
				{
					_waiting[panelType] = new List<Action<UIPanel>>();
					SceneManager.LoadSceneAsync(panelType.Name, LoadSceneMode.Additive);
				}
				return new Future { loader = this, type = panelType };
			}
		}

		sealed class RecordingCommand : UICommand
		{
			public List<string> log;
			public string name;
			public float seconds;

			/// <summary>
			/// Logs around a wait of `seconds`, so the log shows which commands overlap and in what
			/// order they finish.
			/// </summary>
			public IEnumerator Execute()
			{
				log.Add(name + " starts");
				yield return new WaitForSeconds(seconds);
				log.Add(name + " ends");
			}
		}

		/// <summary>
		/// Differs from a plain panel only by its layer, which is what makes `UIMgr` cover the
		/// world.
		/// </summary>
		sealed class FullscreenPanel : UIPanel
		{
			public override UIMgr.LayerNames Layer
			{
				get { return UIMgr.LayerNames.Fullscreen; }
			}
		}

		public UiFrameworkTests()
		{
			// xUnit builds a new instance for each test, so each test registers these scenes and
			// gets a fresh loader.
			foreach (var type in new[] { typeof(STTCreditsPanel), typeof(ConflictOverlay), typeof(DeployShuttlePanel), typeof(LoadingServerPanel), typeof(HUDHideable), typeof(ConfirmationPopupPanel), typeof(FullscreenPanel) })
			{
				SceneTable.Register(type.Name, type);
			}
			new GameObject("PanelLoader").AddComponent<ScenePanelLoader>();
		}

		/// <summary>
		/// Goes to the panel and gives it three frames to load and enter before looking it up.
		/// </summary>
		static T Goto<T>() where T : UIPanel
		{
			UIMgr.Instance.GotoPanel(typeof(T));
			EngineLoop.Frames(3);
			return UIMgr.Instance.FindPanel<T>();
		}

		[Fact]
		public void GotoPanelLoadsItsSceneEntersItAndItsCloseButtonExitsIt()
		{
			IPanelFuture future = UIMgr.Instance.GotoPanel(typeof(STTCreditsPanel));
			// The scene load has only started: the panel is not found yet, yet it counts as
			// loading and the UI stays locked until it enters.
			Assert.False(future.IsLoaded);
			Assert.True(UIMgr.Instance.IsPanelLoadingOrLoaded(typeof(STTCreditsPanel)));
			Assert.True(UIMgr.Instance.IsAnyUILocked);

			EngineLoop.Frames(3);
			var credits = UIMgr.Instance.FindPanel<STTCreditsPanel>();
			Assert.True(credits.Entered);
			Assert.True(UIMgr.Instance.IsPanelOpen<STTCreditsPanel>());
			Assert.True(credits.closeBtn.gameObject.IsVisibleInHierarchy());
			Assert.False(UIMgr.Instance.IsAnyUILocked);

			int exits = 0;
			credits.OnExited += () => exits++;
			// The close button exits the panel once and hides the button with it.
			credits.closeBtn.onClick.Invoke();
			Assert.False(credits.Entered);
			Assert.Equal(1, exits);
			Assert.False(credits.closeBtn.gameObject.IsVisibleInHierarchy());

			// Toggling opens a closed panel and closes an open one, firing another exit.
			UIMgr.Instance.TogglePanel(typeof(STTCreditsPanel));
			Assert.True(credits.Entered);
			UIMgr.Instance.TogglePanel(typeof(STTCreditsPanel));
			Assert.False(credits.Entered);
			Assert.Equal(2, exits);
		}

		[Fact]
		public void APanelReplacesTheOtherInItsLayerAndCloseLayerExitsIt()
		{
			var overlay = Goto<ConflictOverlay>();
			var credits = Goto<STTCreditsPanel>();
			// The overlay and the credits sit in different layers, so both stay entered, with the
			// credits on top.
			Assert.True(overlay.Entered);
			Assert.True(credits.Entered);
			Assert.True(UIMgr.Instance.IsPanelHighestShown(credits));

			DeployShuttlePanel deploy = null;
			int deployExits = 0;
			UIMgr.Instance.EnsurePanel<DeployShuttlePanel>(panel =>
			{
				deploy = panel;
				panel.OnExited += () => deployExits++;
				panel.Open();
			});
			EngineLoop.Frame();
			// Opening the shuttle panel exits the overlay, so the two share a layer.
			Assert.False(overlay.Entered);
			Assert.True(deploy.deployShuttleGB.IsVisibleInHierarchy());
			EngineLoop.Frames(2);
			// Two frames later the shuttle panel has exited on its own, while the credits in their
			// own layer stay open.
			Assert.Equal(1, deployExits);
			Assert.True(credits.Entered);

			// The credits sit in PopupInner, so closing that layer exits them.
			UIMgr.Instance.CloseLayer(UIMgr.LayerNames.PopupInner);
			Assert.False(credits.Entered);
			Assert.False(UIMgr.Instance.IsPanelOpen<STTCreditsPanel>());
		}

		[Fact]
		public void AFullscreenPanelHidesTheHudUntilItCloses()
		{
			var hideable = Goto<HUDHideable>();
			var covered = new List<bool>();
			UIMgr.Instance.OnCoveredChanged += covered.Add;

			var fullscreen = Goto<FullscreenPanel>();
			Assert.True(UIMgr.Instance.isCoveringWorld);
			Assert.True(UIMgr.Instance.IsWorldBlocked());
			// The HUD part stays entered but is deactivated and hidden while the fullscreen panel
			// covers the world.
			Assert.True(hideable.Entered);
			Assert.False(hideable.Active);
			Assert.False(hideable.gameObject.IsVisibleInHierarchy());
			Assert.False(UIMgr.Instance.IsPanelHighestShown(hideable));

			fullscreen.Close();
			Assert.False(UIMgr.Instance.isCoveringWorld);
			Assert.True(hideable.Active);
			// The cover event fires once on and once off.
			Assert.Equal(new[] { true, false }, covered);

			// The resumer reopens the closed panel; `ReturnToHUD` exits it again and leaves the
			// HUD active.
			fullscreen.Resumer()();
			Assert.True(fullscreen.Entered);
			UIMgr.Instance.ReturnToHUD();
			Assert.False(fullscreen.Entered);
			Assert.True(hideable.Active);
		}

		[Fact]
		public void AConfirmationRunsOnlyTheChosenCallbackAndClosesFirst()
		{
			var chosen = new List<string>();
			ConfirmationPopupPanel.Build()
				.Title("Reset")
				.Message("Are you sure?")
				.OnConfirm(() => chosen.Add("confirm " + UIMgr.Instance.IsPanelOpen<ConfirmationPopupPanel>()))
				.OnCancel(() => chosen.Add("cancel"))
				.Show();
			EngineLoop.Frames(3);
			var popup = UIMgr.Instance.FindPanel<ConfirmationPopupPanel>();
			Assert.Equal("Are you sure?", popup.messageTxt.text);
			Assert.True(popup.normalConfirm.confirmBtn.gameObject.IsVisibleInHierarchy());
			Assert.False(popup.bigConfirm.confirmBtn.gameObject.IsVisibleInHierarchy());

			popup.normalConfirm.confirmBtn.onClick.Invoke();
			// The popup closes before the confirm callback runs, so the callback sees it closed;
			// cancel is not called.
			Assert.Equal(new[] { "confirm False" }, chosen);

			// Reuses the same popup instance, shown at once with the big confirm in place of the
			// normal one.
			ConfirmationPopupPanel.Build().UseBigConfirm().OnConfirm(() => chosen.Add("second confirm")).OnCancel(() => chosen.Add("cancel")).Show();
			Assert.True(popup.bigConfirm.confirmBtn.gameObject.IsVisibleInHierarchy());
			// Escape on a confirmation runs its cancel callback and closes it.
			UIMgr.Instance.OnEscapeKeyPressed();
			Assert.Equal(new[] { "confirm False", "cancel" }, chosen);
			Assert.False(popup.Entered);
		}

		[Fact]
		public void EscapeClosesTheTopPanelFirstButNeverTheHudNorWhileTheUiIsLocked()
		{
			var hideable = Goto<HUDHideable>();
			Assert.True(hideable.Entered);
			var overlay = Goto<ConflictOverlay>();
			var credits = Goto<STTCreditsPanel>();

			// While the UI is locked, escape closes nothing.
			UIMgr.Instance.IsUILocked = true;
			UIMgr.Instance.OnEscapeKeyPressed();
			Assert.True(credits.Entered);
			UIMgr.Instance.IsUILocked = false;

			// Each escape closes the highest panel first: the credits, then the overlay, and never
			// the HUD part.
			UIMgr.Instance.OnEscapeKeyPressed();
			Assert.False(credits.Entered);
			Assert.True(overlay.Entered);
			UIMgr.Instance.OnEscapeKeyPressed();
			Assert.False(overlay.Entered);
			UIMgr.Instance.OnEscapeKeyPressed();
			Assert.True(hideable.Entered);
			Assert.True(UIMgr.Instance.IsPanelHighestShown(hideable));
		}

		[Fact]
		public void TheLoadingPanelShowsWhileTheUiIsLockedButNotForAQuietLock()
		{
			// Loads the panel without entering it.
			UIMgr.Instance.LoadPanel(typeof(LoadingServerPanel));
			EngineLoop.Frames(3);
			var loading = UIMgr.Instance.FindPanel<LoadingServerPanel>();
			Assert.False(loading.Entered);

			UIMgr.Instance.LockUIQuiet();
			// A quiet lock keeps the loading panel away even after a full second.
			EngineLoop.Run(1f);
			Assert.True(UIMgr.Instance.IsUILocked);
			Assert.False(loading.Entered);
			UIMgr.Instance.IsUILocked = false;

			UIMgr.Instance.IsUILocked = true;
			// A plain lock shows the loading panel only after a delay: not at 0.1 s, but by 0.3 s.
			EngineLoop.Run(0.1f);
			Assert.False(loading.Entered);
			EngineLoop.Run(0.2f);
			Assert.True(loading.Entered);
			Assert.True(loading.loadingServerItem.contents.activeSelf);
			Assert.True(UIMgr.Instance.IsWorldBlocked());

			// Unlocking exits the loading panel and hides its contents at once.
			UIMgr.Instance.IsUILocked = false;
			Assert.False(loading.Entered);
			Assert.False(loading.loadingServerItem.contents.activeSelf);

			UIMgr.Instance.IsUILocked = true;
			// A lock released before the delay never shows the panel.
			UIMgr.Instance.IsUILocked = false;
			EngineLoop.Run(1f);
			Assert.False(loading.Entered);
		}

		[Fact]
		public void StartupSequenceWaitsForAPanelToBeClosedBeforeItsNextStep()
		{
			var steps = new List<string>();
			var sequence = new StartupActionSequence();
			sequence.AddPanel(typeof(STTCreditsPanel));
			// The next step gets its own continuation, which it must call for the sequence to go
			// on.
			sequence.Add(next => { steps.Add("after credits"); next(); });
			sequence.Play();

			EngineLoop.Frames(3);
			var credits = UIMgr.Instance.FindPanel<STTCreditsPanel>();
			Assert.True(credits.Entered);
			Assert.Empty(steps);

			// Closing the panel runs the next step right away, without waiting for a frame.
			credits.Close();
			Assert.Equal(new[] { "after credits" }, steps);
		}

		[Fact]
		public void CommandQueueRunsOneCommandAtATimeAndACompositesPartsTogether()
		{
			var log = new List<string>();
			var host = new GameObject("host").AddComponent<Spinner>();
			var processor = new UICommandQueueProcessor(host);
			// The composite starts both parts together and ends when the longer one, the 1 s
			// slide, has ended.
			processor.Enqueue(new CompositeUICommand(host,
				new RecordingCommand { log = log, name = "slide", seconds = 1f },
				new RecordingCommand { log = log, name = "line", seconds = 0.5f }));
			processor.Enqueue(new RecordingCommand { log = log, name = "countdown", seconds = 0.5f });
			processor.Start();

			EngineLoop.Run(0.7f);
			// At 0.7 s both parts have started and the 0.5 s line has ended, while the countdown
			// waits for the whole composite.
			Assert.Equal(new[] { "slide starts", "line starts", "line ends" }, log);

			EngineLoop.Run(0.5f);
			// At 1.2 s the slide has ended at 1.0 s and the countdown has started; it would end at
			// 1.5 s.
			Assert.Equal(new[] { "slide starts", "line starts", "line ends", "slide ends", "countdown starts" }, log);

			// Stopping halts the running countdown, so its end is never logged and the log keeps
			// five entries.
			processor.Stop();
			EngineLoop.Run(1f);
			Assert.Equal(5, log.Count);
		}
	}
}
