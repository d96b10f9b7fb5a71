/*
 * Keeps one undo history as a stack of commands, each holding a closure that reverts one change
 * and a description shown in the menu and status bar. Deletion goes through PushDeleteUndo, which
 * deactivates the object instead of destroying it and records it in a list, so its undo closure
 * can reactivate it through RestoreDeletedGameobject. Clear destroys whatever is still in that
 * list. Between StartGroupedUndo and EndGroupedUndo, pushed commands collect in a side list and
 * are then pushed as one GroupedUndoCommand. Every push and every undo marks the scene as changed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class UndoManager {
	/// <summary>
	/// Created on first use; every static member works on this one instance.
	/// </summary>
	private static UndoManager _instance = null;
	public static UndoManager Instance {
		get {
			if (_instance == null) { 
				_instance = new UndoManager();
			}
			return _instance;
		}
	}

	#region Undo Methods
	public static void PushUndo(UndoCommand command) {
		// When undo is disabled the command is dropped and the scene is not marked as changed.
		if (!Instance.m_enabled) {
			return;
		}

		// A non-empty group description means a group is open, so the command waits in the group
		// list instead of going on the stack.
		if (Instance.m_groupedUndoDescription != string.Empty) {
			Instance.m_groupedUndoCommands.Add(command);
		} else {
			Instance.m_undoStack.Push(command);
		}

		FlowApplication.ChangedScene();
	}

	public static void PushDeleteUndo(UndoDeleteCommand command) {
		// When undo is disabled this returns before deactivating, so the object stays active and
		// is not recorded.
		if (!Instance.m_enabled) {
			return;
		}

		if (Instance.m_groupedUndoDescription != string.Empty) {
			Instance.m_groupedUndoCommands.Add(command);
		} else {
			Instance.m_undoStack.Push(command);
		}
		Instance.m_deletedGameObjects.Add(command.gameobject);

		var selectableObject = command.gameobject.GetComponent<SelectableObject>();
		if (selectableObject) {
			// The deleted flag is set, and OnDelete is sent to the gizmo and then the object;
			// receivers without that method are skipped.
			selectableObject.deleted = true;
			if (selectableObject.gizmo) {
				selectableObject.gizmo.SendMessage("OnDelete", SendMessageOptions.DontRequireReceiver);
			}
		}

		command.gameobject.SendMessage("OnDelete",SendMessageOptions.DontRequireReceiver);
		command.gameobject.SetActive(false);

		FlowApplication.ChangedScene();
	}
	#endregion
	
	/// <summary>
	/// Expects a non-empty stack; the title menu enables Undo only when CanUndo is true.
	/// </summary>
	public static void UndoLast() {
		UndoCommand lastCommand = Instance.m_undoStack.Pop();
		lastCommand.UndoAction();
		FlowApplication.ChangedScene();

		StatusBar.PushMessage("Undo: " + lastCommand.Description);
	}
	
	public static bool CanUndo {
		get {
			return Instance.m_undoStack.Count > 0;
		}
	}

	public static void RestoreDeletedGameobject(GameObject gameobject) {
		// Only objects recorded by PushDeleteUndo are restored; any other object, or one already
		// restored, is ignored.
		GameObject restoredGameObject = Instance.m_deletedGameObjects.Find(delegate(GameObject i) {
			return i == gameobject;
		});
		if (restoredGameObject) {
			restoredGameObject.SetActive(true);
			// Removed from the list so that Clear no longer destroys it; it was reactivated just
			// before, ahead of OnRestore.
			Instance.m_deletedGameObjects.Remove(restoredGameObject);

			restoredGameObject.SendMessage("OnRestore",SendMessageOptions.DontRequireReceiver);

			var selectableObject = restoredGameObject.GetComponent<SelectableObject>();
			if (selectableObject) {
				selectableObject.deleted = false;
				if (selectableObject.gizmo) {
					selectableObject.gizmo.OnRestore();
				}
			}
		}
	}

	public static void Clear() {
		// Destroys the deactivated objects, since no undo step can restore them once the stack is
		// cleared.
		foreach (GameObject go in Instance.m_deletedGameObjects) {
			UnityEngine.Object.Destroy(go);
		}
		Instance.m_deletedGameObjects.Clear();

		Instance.m_undoStack.Clear();
	}
	
	[SerializeField]
	private bool m_enabled = true;
	private Stack<UndoCommand> m_undoStack = new Stack<UndoCommand>();
	private List<GameObject> m_deletedGameObjects = new List<GameObject>();
	private List<UndoCommand> m_groupedUndoCommands = new List<UndoCommand>();
	/// <summary>
	/// Empty means no group is open; StartGroupedUndo sets it and EndGroupedUndo resets it.
	/// </summary>
	private string m_groupedUndoDescription = string.Empty;

	/// <summary>
	/// Returns the description of the top item of the undo stack
	/// </summary>
	public static string LastUndoDescription {
		get {
			if (Instance.m_undoStack.Count > 0) {
				return Instance.m_undoStack.Peek().Description;
			} else {
				return string.Empty;
			}
		}
	}

	/// <summary>
	/// Enable or disable undo
	/// </summary>
	/// <param name="state">true to enable undo</param>
	public static void SetEnabled(bool state) {
		Instance.m_enabled = state;
	}

	/// <summary>
	/// Gets the state of undo
	/// </summary>
	public static bool Enabled {
		get {
			return Instance.m_enabled;
		}
	}

	/// <summary>
	/// Starts combining multiple undo commands into one.
	/// </summary>
	/// <param name="description">Description.</param>
	public static void StartGroupedUndo(string description) {
		// Starting a new group discards commands collected by a group that was never ended.
		Instance.m_groupedUndoCommands.Clear();
		Instance.m_groupedUndoDescription = description;
	}

	/// <summary>
	/// Ends the grouped undo
	/// </summary>
	public static void EndGroupedUndo() {
		// An empty group pushes nothing to the stack.
		if (Instance.m_groupedUndoCommands.Count < 1) {
			Instance.m_groupedUndoCommands.Clear();
			Instance.m_groupedUndoDescription = string.Empty;
			return;
		}
		// The description is cleared before PushUndo, so the grouped command lands on the stack
		// rather than back in the group list.
		var command = new GroupedUndoCommand(Instance.m_groupedUndoCommands.ToArray(),Instance.m_groupedUndoDescription);
		Instance.m_groupedUndoCommands.Clear();
		Instance.m_groupedUndoDescription = string.Empty;
		PushUndo(command);
	}
}

public class GroupedUndoCommand : UndoCommand {
	/// <summary>
	/// Undoing the group runs its members' undos in reverse order, the last recorded first.
	/// </summary>
	public GroupedUndoCommand(UndoCommand[] undoCommands, string description) : base(() => {
		for (int i = undoCommands.Length - 1; i >= 0; i--){
			undoCommands[i].UndoAction();
		}
	}, description) {
		UndoActions = new Action[undoCommands.Length];
		for (int i = 0; i < UndoActions.Length; i++) {
			UndoActions[i] = undoCommands[i].UndoAction;
		}
	}

	public Action[] UndoActions { get; private set; }
}

public class UndoCommand {
	public UndoCommand(Action undoAction, string description) {
		UndoAction = undoAction;
		Description = description;
	}

	public Action UndoAction { get; private set; }
	public string Description { get; private set; }
}

public class UndoDeleteCommand : UndoCommand {
	/// <summary>
	/// The undo closure restores the object through the manager, which acts only while the object
	/// is still in its deleted list.
	/// </summary>
	public UndoDeleteCommand(GameObject gameobject, string description) : base(() => {
		UndoManager.RestoreDeletedGameobject(gameobject);
	}, description) {
		this.gameobject = gameobject;
	}

	public GameObject gameobject { get; private set; }	
}
