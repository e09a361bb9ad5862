// The engine's part of the start program: builds under an inactive root what a scene file would
// hold (managers, UI, prefabs, every field set), then activates the root so Awake runs as in a scene.
using System;
using System.Collections.Generic;
using System.Reflection;
using MiroRix.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Start
{
    public static class Scene
    {
        /// <summary>
        /// Everything built hangs under this object; Program searches it for buttons.
        /// </summary>
        public static GameObject root;

        /// <summary>
        /// An object made inactive stays inactive when the root is activated later.
        /// </summary>
        static GameObject Make(string name, Transform parent, bool active = true)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.SetActive(active);
            return go;
        }

        static T Add<T>(string name, Transform parent) where T : Component
        {
            return Make(name, parent).AddComponent<T>();
        }

        /// <summary>
        /// Gives every unset public UI field of c an object named after it (prefix.field when
        /// prefix is set), under the object of the field named in parents, else under c.
        /// Fields of project behaviours (panels, chat box) are filled the same way, one level down.
        /// </summary>
        static void Wire(Component c, string prefix, Dictionary<string, string> parents = null)
        {
            Dictionary<string, Transform> made = new Dictionary<string, Transform>();
            foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                // Fields already set, before Wire or by an earlier Wire, are kept as they are.
                if (f.GetValue(c) != null)
                    continue;
                string name = prefix.Length > 0 ? prefix + "." + f.Name : f.Name;
                string parentName;
                // The parent must be a field that comes earlier in field order, because made holds
                // only fields already created; "turnInfoBodyLbl" goes under the object made for
                // "turnInfo".
                Transform parent = parents != null && parents.TryGetValue(f.Name, out parentName) ? made[parentName] : c.transform;
                Type t = f.FieldType;
                object value = null;
                if (t == typeof(GameObject))
                    value = Make(name, parent);
                else if (t == typeof(Transform))
                    value = Make(name, parent).transform;
                else if (t == typeof(TMP_Text))
                    value = Add<TextMeshProUGUI>(name, parent);
                else if (t == typeof(Material))
                    value = new Material(name);
                else if (t == typeof(Texture2D))
                {
                    Texture2D texture = new Texture2D(4, 4);
                    texture.name = name;
                    value = texture;
                }
                else if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && (t.Namespace == null || t == typeof(Button) || t == typeof(RawImage)))
                {
                    Component child = Make(name, parent).AddComponent(t);
                    if (t.Namespace == null)
                        Wire(child, name);
                    value = child;
                }
                if (value == null)
                    continue;
                f.SetValue(c, value);
                // Materials and textures have no transform, so they are recorded as null and
                // cannot serve as parents.
                made[f.Name] = value is GameObject ? ((GameObject)value).transform : value is Component ? ((Component)value).transform : null;
            }
        }

        static Dictionary<string, string> Parents(string spec)
        {
            Dictionary<string, string> parents = new Dictionary<string, string>();
            // Groups are "parent: child, child;": "turnInfo: turnInfoBodyLbl" maps turnInfoBodyLbl
            // to turnInfo. A child named twice keeps its last parent.
            foreach (string group in spec.Split(';'))
            {
                string[] pair = group.Split(':');
                foreach (string child in pair[1].Split(','))
                    parents[child.Trim()] = pair[0].Trim();
            }
            return parents;
        }

        public static GameObject Build()
        {
            root = new GameObject("scene");
            // While the root is inactive, the components added below do not run Awake, so every
            // field is set before any of them starts.
            root.SetActive(false);
            Transform r = root.transform;
            // Prefabs stay inactive even after the root is activated, so the templates never run
            // or show.
            GameObject prefabs = Make("prefabs", r, false);

            SceneManager sceneManager = Add<SceneManager>("sceneManager", r);
            // Both menus start hidden under the root.
            sceneManager.mainMenu = Make("mainMenu", r, false);
            sceneManager.campaignMenu = Make("campaignMenu", r, false);
            MultiplayerMenu menu = sceneManager.mainMenu.AddComponent<MultiplayerMenu>();
            menu.rowPrefab = Add<ExistingGameRow>("row", prefabs.transform);
            Wire(menu.rowPrefab, "row");
            menu.rowParent = Make("rows", menu.transform).transform;
            Add<ServerManager>("serverManager", r);

            // Game render and its prefabs: tile, axis label, ship, one model per entity type.
            GameRender render = Add<GameRender>("gameRender", r);
            render.hiddenP1Material = new Material("hiddenP1");
            render.hiddenP2Material = new Material("hiddenP2");
            render.boardTilePrefab = Add<BoardTileRender>("tilePrefab", prefabs.transform);
            // The tile collider is TILE_SIZE square and 0.2 high.
            render.boardTilePrefab.gameObject.AddComponent<BoxCollider>().size = new Vector3(GameRender.TILE_SIZE, 0.2f, GameRender.TILE_SIZE);
            Wire(render.boardTilePrefab, "tile");
            render.axisLabelPrefab = Add<BoardAxisLabelRender>("axisLabelPrefab", prefabs.transform);
            Wire(render.axisLabelPrefab, "axis");
            render.boardEntityPrefab = Add<BoardEntityRender>("shipPrefab", prefabs.transform);
            render.boardEntityPrefab.gameObject.AddComponent<BoxCollider>().size = new Vector3(3f, 1f, 3f);
            List<ShipBaseRender> models = new List<ShipBaseRender>();
            // One model per entity type: the black hole gets a planet and a spinner, and every
            // other type gets an instance and a mesh wired with the type name as prefix.
            foreach (BoardEntity.Type type in Enum.GetValues(typeof(BoardEntity.Type)))
            {
                ShipBaseRender model;
                if (type == BoardEntity.Type.BLACK_HOLE)
                {
                    BlackHoleRender blackHole = Add<BlackHoleRender>("model:" + type, prefabs.transform);
                    blackHole.planet = Make("planet", blackHole.transform).transform;
                    Add<BlackHole>("spinner", blackHole.transform).dir = 1;
                    model = blackHole;
                }
                else
                {
                    model = Add<ShipBaseRender>("model:" + type, prefabs.transform);
                    Add<ShipInstanceRender>("instance", model.transform);
                    ShipMeshRender mesh = Add<ShipMeshRender>("mesh", model.transform);
                    mesh.gameObject.AddComponent<MeshRenderer>();
                    Wire(mesh, type.ToString());
                }
                model.type = type;
                // Every model gets one trail particle system as its movement effect.
                model.movementEffects = new ParticleSystem[] { Add<ParticleSystem>("trail", model.transform) };
                models.Add(model);
            }
            render.shipModelPrefabs = models.ToArray();

            // Explosion pools: prefab N carries a particle system and returns itself to pool N.
            AssetsManager assets = Add<AssetsManager>("assetsManager", r);
            // Fills the fields explosion1Prefab to explosion7Prefab by name; a name without such a
            // field makes GetField return null, and the SetValue call then throws.
            for (int i = 1; i <= 7; i++)
            {
                GameObject explosion = Make("explosion" + i, prefabs.transform);
                explosion.AddComponent<ParticleSystem>().duration = 1.5f;
                explosion.AddComponent<AssetManagerAutoReset>().id = i;
                typeof(AssetsManager).GetField("explosion" + i + "Prefab").SetValue(assets, explosion);
            }

            CameraManager cameraManager = Add<CameraManager>("cameraManager", r);
            // An empty prefix names the made objects after the fields themselves, such as p1Loc.
            Wire(cameraManager, string.Empty);
            cameraManager.p1Loc.localPosition = new Vector3(0, 40, 75);
            cameraManager.p1Loc.localRotation = Quaternion.Euler(0, 180, 0);
            cameraManager.p2Loc.localPosition = new Vector3(0, 40, -30);
            // Wire makes no Camera fields, as Camera is neither a project type nor Button or
            // RawImage, so both cameras are added here. The main camera starts as a child of the
            // first player's location.
            cameraManager.mainCam = Add<Camera>("mainCam", cameraManager.p1Loc);
            cameraManager.whiteCamera = Add<Camera>("whiteCamera", cameraManager.mainCam.transform);

            GameUIManager ui = Add<GameUIManager>("gameUI", r);
            // Each group puts the listed fields under the object made for the named field, which
            // Wire made earlier in the same pass.
            Wire(ui, string.Empty, Parents("gameSelectionUI: selectionInstructionLbl, selectionShipInfo, useLastSelectionBtn, randomisePlacementBtn, startGameBtn;"
                + "selectionShipInfo: selectionShipTitleLbl, selectionShipBodyLbl, selectionShipInfoBtn;"
                + "gameInProgressUI: shipInfo, turnInfo, activateBtn, retreatBtn, revealBtn, doneBtn, replayLastMoveBtn, aiConfirmBtn;"
                + "shipInfo: shipInfoTitleLbl, shipInfoBodyLbl, closeShipInfoBtn; turnInfo: turnInfoBodyLbl;"
                + "gameFinishedUI: finishedScenarioInfo, finishedSinglePlayerInfo, finishedMultiplayerInfo"));
            foreach (GameUIPlayerPanel panel in new[] { ui.player1Panel, ui.player2Panel })
            {
                // Moves each chat label into its bubble, then hides the bubble, so chat text
                // starts out hidden.
                panel.chatBox.textLbl.transform.SetParent(panel.chatBox.bubble.transform, false);
                panel.chatBox.bubble.SetActive(false);
            }
            // Wired in the scene, as the panel adds no listener of its own.
            ui.finishedMultiplayerInfo.mainMenuBtn.onClick.AddListener(ui.finishedMultiplayerInfo.ReturnToMainMenu);

            InputManager input = Add<InputManager>("inputManager", r);
            // Set by hand, since the input manager is not wired.
            input.gameUIManager = ui;
            input.cam = cameraManager.mainCam;

            Wire(Add<OverlayUIManager>("overlayUI", r), string.Empty);

            WindowManager windows = Add<WindowManager>("windowManager", r);
            Wire(Add<BoardEntityInfoWindow>("boardEntityInfoWindow", windows.transform), "info");
            Wire(Add<GamePausedWindow>("gamePausedWindow", windows.transform), "paused");
            Add<MiniLoadingWindow>("miniLoadingWindow", windows.transform);
            Wire(Add<AlertWindow>("alertWindow", windows.transform), "alert");
            // The true argument reaches windows that are already inactive; all start closed so the
            // window manager opens them itself.
            foreach (Window window in windows.GetComponentsInChildren<Window>(true))
                window.gameObject.SetActive(false);

            GameObject floor = Make("floor", r);
            // A wide, thin box whose top sits at y -0.45, just under the board, on the "Floor"
            // layer.
            floor.layer = LayerMask.NameToLayer("Floor");
            BoxCollider floorBox = floor.AddComponent<BoxCollider>();
            floorBox.center = new Vector3(0, -0.5f, 0);
            floorBox.size = new Vector3(2000, 0.1f, 2000);

            // Activating the root runs Awake on every active component, as loading a scene would.
            root.SetActive(true);
            return root;
        }
    }
}
