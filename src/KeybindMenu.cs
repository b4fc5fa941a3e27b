/*
 * Lets player 0 rebind keyboard inputs with Rewired's InputMapper. OnEnable loads saved user data,
 * configures the mapper and hooks its events; StartListening begins a capture for the selected
 * keybind row, OnConflictFound resolves clashes within the same map, and mapping or stopping
 * refreshes the rows. Update moves the selection only when inheritNav is off and the mapper is
 * idle, and the reset button reloads stock maps.
 */
using UnityEngine;
using System.Collections.Generic;
using Rewired;

public class KeybindMenu : UINavigator
{
    /// <summary>
    /// Category used by controllerMap; StartListening overwrites it with the selected row's
    /// category.
    /// </summary>
    string category = "Default";
    const string uiCategory = "Constant";
    const string layout = "Custom";
    ControllerType selectedControllerType = ControllerType.Keyboard;
    int selectedControllerId = 0;//Always only player 0

    Player rewired => ReInput.players.GetPlayer(0);
    public Controller controller => rewired.controllers.GetController(selectedControllerType, selectedControllerId);
    
    public ControllerMap controllerMap => (controller == null) ? null : rewired.controllers.maps.GetMap(controller.type, controller.id, category, layout);

    Rewired.InputMapper inputMapper = new();
    /// <summary>
    /// Scratch list reused by OnConflictFound and cleared after each use.
    /// </summary>
    List<ActionElementMap> temporaryElementMapList = new();

    public bool inheritNav = false;
    public UISelectionButton resetKeybinds;

    public void SetCategory(string c) {
        category = c;
    }
    void OnInputMapped(InputMapper.InputMappedEventData data) {
        Refresh();
    }
    /// <summary>
    /// Only a clash in the same layout and category as the edited map is handled, and the first
    /// such conflict is the one used.
    /// </summary>
    void OnConflictFound(InputMapper.ConflictFoundEventData data) {
        ElementAssignmentInfo source = data.assignment;
        int sourceLayout = source.controllerMap.layoutId;
        int sameMapConflictIndex = -1;
        for (int x = 0; x < data.conflicts.Count; x++) {
            ElementAssignmentConflictInfo conflict = data.conflicts[x];
            int conflictLayout = conflict.controllerMap.layoutId;
            if (conflictLayout == sourceLayout && conflict.controllerMap.categoryId == source.controllerMap.categoryId) {
                sameMapConflictIndex = x;
                break;
            }
        }

        // Clashes found only in other maps are accepted with Add.
        if (sameMapConflictIndex == -1) {
            Debug.Log("External keymap conflict. Added anyway");
            data.responseCallback(InputMapper.ConflictResponse.Add);
            return;
        }
        ElementAssignmentConflictInfo sameMapConflict = data.conflicts[sameMapConflictIndex];
        // Pressing the key already bound to this same action and direction answers Ignore.
        if (sameMapConflict.actionId == source.action.id && sameMapConflict.elementMap.axisContribution == source.axisContribution) {
            data.responseCallback(InputMapper.ConflictResponse.Ignore);
            Debug.Log("ignored");
            return;
        }
        
        // Counts the keys the conflicting action has in that direction; with exactly one, taking
        // it would leave that action keyless, so the clash is ignored, or cancelled when that key
        // displays as ESC.
        int couldAlternate = 0;
        controllerMap.GetElementMapsWithAction(sameMapConflict.actionId, true, temporaryElementMapList); //actionwthtag kinda caked
        for (int k = 0; k < temporaryElementMapList.Count; k++) {
            if (temporaryElementMapList[k].axisContribution == sameMapConflict.elementMap.axisContribution && temporaryElementMapList[k].keyboardKeyCode != KeyboardKeyCode.None) {
                couldAlternate++;
            }
        }
        temporaryElementMapList.Clear();
        if (couldAlternate == 1) {
            if (sameMapConflict.elementDisplayName == "ESC") { //dirty
                data.responseCallback(InputMapper.ConflictResponse.Cancel);
                return;
            }
            data.responseCallback(InputMapper.ConflictResponse.Ignore);
        }
        else {
            // Otherwise the binding is moved by hand: the edited entry is replaced by one for the
            // source action on the conflicting key and modifiers, the conflicting action gets an
            // empty entry, and its old entry is removed; Cancel keeps the mapper from applying the
            // assignment itself.
            controllerMap.DeleteElementMap(source.elementMap.id);
            controllerMap.CreateElementMap(source.action.id, source.axisContribution, sameMapConflict.keyCode, sameMapConflict.modifierKeyFlags);
            //the other alternate ones
            controllerMap.CreateElementMap(sameMapConflict.actionId, sameMapConflict.elementMap.axisContribution, KeyCode.None, ModifierKeyFlags.None);
            controllerMap.DeleteElementMap(sameMapConflict.elementMapId);
            Debug.Log("Cancel. We handled the replace instead");
            data.responseCallback(InputMapper.ConflictResponse.Cancel);
        }

    }
    /// <summary>
    /// Skips the column holding the reset button, since foreach casts every row to
    /// UISelectionKeybind and that button is not one.
    /// </summary>
    public void Refresh() {
        foreach (UIColumn c in columns) {
            if (!c.rows.Contains(resetKeybinds)) {
                foreach (UISelectionKeybind k in c.rows) {
                    k.Refresh();
                }
            }
        }
    }
    /// <summary>
    /// After capture ends, maps in the Constant, Default and Rhythm categories of the Custom layout
    /// are enabled again and rows refreshed.
    /// </summary>
    void OnStopped(InputMapper.StoppedEventData data) {
        rewired.controllers.maps.SetMapsEnabled(true, uiCategory, layout);
        rewired.controllers.maps.SetMapsEnabled(true, "Default", layout);
        rewired.controllers.maps.SetMapsEnabled(true, "Rhythm", layout);
        Refresh();
    }
    /// <summary>
    /// Handlers are added here and removed together in OnDisable, keeping one set per enable; if
    /// Rewired isn't ready, the return skips all setup, including the reset button hook.
    /// </summary>
    void OnEnable()
    {
        if (!ReInput.isReady) return;
        if (!inheritNav) { //mr pausey
            FileStorage.options.SetAndApplyKeyboardLayoutIndex(RewiredConsts.Layout.Keyboard.CUSTOM);
        }
        ReInput.userDataStore.Load();
        // Capture gives up after 3 seconds, and mouse movement on either axis is not taken as a
        // binding.
        inputMapper.options.timeout = 3f;
        inputMapper.options.ignoreMouseXAxis = true;
        inputMapper.options.ignoreMouseYAxis = true;
        inputMapper.InputMappedEvent += OnInputMapped;
        inputMapper.StoppedEvent += OnStopped;
        inputMapper.ConflictFoundEvent += OnConflictFound;
        resetKeybinds.AfterPress += ResetKeybindsPress;
    }
    void OnDisable()
    {
        inputMapper.Stop();
        inputMapper.RemoveAllEventListeners();
        resetKeybinds.AfterPress -= ResetKeybindsPress;
    }
    /// <summary>
    /// The selected element must be a UISelectionKeybind or the cast throws; its category is copied
    /// so controllerMap and the conflict handler work on the captured map's category.
    /// </summary>
    public void StartListening() {
        UISelectionKeybind current = (UISelectionKeybind)getCurrentElement();
        category = current.category;
        InputMapper.Context context = new() // The context tells your new Input Mapper which Action and Element Map to link your new binding to. 
        {
            actionId = current.actionId,
            controllerMap = current.controllerMap,
            actionRange = current.actionRange,
            actionElementMapToReplace = current.controllerMap.GetElementMap(current.actionElementMapId)
                                          //None in the case of a new Element Map
        };
        inputMapper.Start(context);
    }
    void Start() {
        foreach(ActionElementMap a in controllerMap.AllMaps) {
            Debug.Log(a.actionDescriptiveName + ": " + a.elementIdentifierName);
        }
    }
    void Update()
    {
        // Column and row moves are ignored while the mapper is listening, and entirely when
        // inheritNav is set.
        if (!inheritNav) {
            Selected();
            if (inputMapper.status != InputMapper.Status.Listening) {
                if (rewired.GetButtonDown("Horizontal") || rewired.GetButtonDown("Interact Right")) {
                    ChangeResultMethods.Changed(IncrCol());
                }
                if (rewired.GetNegativeButtonDown("Horizontal") || rewired.GetButtonDown("Interact Left")) {
                    ChangeResultMethods.Changed(DecrCol());
                }
                if (rewired.GetButtonDown("Vertical")) {
                    ChangeResultMethods.Changed(DecrRow());
                }
                if (rewired.GetNegativeButtonDown("Vertical")) {
                    ChangeResultMethods.Changed(IncrRow());
                }
            }
        }
    }
    /// <summary>
    /// Reloads stock maps for controller id 0 of the current controller type across category ids 0
    /// to 2 and layout ids 0 to 5, eighteen loads in all, then refreshes the rows.
    /// </summary>
    void ResetKeybindsPress(UISelectionButton button) {

        rewired.controllers.maps.LoadMap(controller.type, 0, 0, 0);
        rewired.controllers.maps.LoadMap(controller.type, 0, 1, 0);
        rewired.controllers.maps.LoadMap(controller.type, 0, 2, 0);

        rewired.controllers.maps.LoadMap(controller.type, 0, 0, 1);
        rewired.controllers.maps.LoadMap(controller.type, 0, 1, 1);
        rewired.controllers.maps.LoadMap(controller.type, 0, 2, 1);

        rewired.controllers.maps.LoadMap(controller.type, 0, 0, 2);
        rewired.controllers.maps.LoadMap(controller.type, 0, 1, 2);
        rewired.controllers.maps.LoadMap(controller.type, 0, 2, 2);
        
        rewired.controllers.maps.LoadMap(controller.type, 0, 0, 3);
        rewired.controllers.maps.LoadMap(controller.type, 0, 1, 3);
        rewired.controllers.maps.LoadMap(controller.type, 0, 2, 3);
        
        rewired.controllers.maps.LoadMap(controller.type, 0, 0, 4);
        rewired.controllers.maps.LoadMap(controller.type, 0, 1, 4);
        rewired.controllers.maps.LoadMap(controller.type, 0, 2, 4);

        rewired.controllers.maps.LoadMap(controller.type, 0, 0, 5);
        rewired.controllers.maps.LoadMap(controller.type, 0, 1, 5);
        rewired.controllers.maps.LoadMap(controller.type, 0, 2, 5);

        Refresh();
    }
}
