/*
 * Polls the keyboard each frame and maps shortcuts to application, tool and selection actions,
 * only while the main layout window is active. Control combinations for quit, new, save, save-as
 * and open return at once, so at most one of them fires per frame and the shortcuts after them are
 * skipped that frame. Plain letters pick tools, toggle the coordinate space or frame the
 * selection, and the later Control combinations undo and duplicate.
 */
using UnityEngine;

public class RuntimeInputManager : MonoBehaviour
{
    void Update()
    {
        // Keeps shortcuts away from popups and dialogs, whose windows are not Main.
        if (FlowApplication.LayoutManager.ActiveWindow == LayoutManager.ActiveWindowTypes.Main)
        {
            {
                // Returns here so the plain Q branch below does not also pick the Select tool.
                if (Input.GetKeyDown(KeyCode.Q) && GetActionKey())
                {
                    FlowApplication.Quit();
                    return;
                }

                if (Input.GetKeyDown(KeyCode.N) && GetActionKey())
                {
                    FlowApplication.NewScene();
                    return;
                }

                // Shift is excluded so Ctrl+Shift+S reaches the save-as branch below instead of
                // plain save.
                if (Input.GetKeyDown(KeyCode.S) && GetActionKey()
                    && !(Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift)))
                {
                    FlowApplication.SaveScene();
                    return;
                }

                if (Input.GetKeyDown(KeyCode.S) && GetActionKey())
                {
                    if (Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift))
                    {
                        FlowApplication.SaveSceneAs();
                        return;
                    }
                }

                if (Input.GetKeyDown(KeyCode.O) && GetActionKey())
                {
                    FlowApplication.LoadScene();
                    return;
                }

                // The tool keys check no modifier, so Ctrl+R, for example, still picks Scale.
                if (Input.GetKeyDown(KeyCode.Q))
                {
                    InteractTools.SetActive(InteractTool.Select);
                }
                if (Input.GetKeyDown(KeyCode.W))
                {
                    InteractTools.SetActive(InteractTool.Move);
                }
                if (Input.GetKeyDown(KeyCode.E))
                {
                    InteractTools.SetActive(InteractTool.Rotate);
                }
                if (Input.GetKeyDown(KeyCode.R))
                {
                    InteractTools.SetActive(InteractTool.Scale);
                }
                if (Input.GetKeyDown(KeyCode.T))
                {
                    InteractTools.SetActive(InteractTool.ScaleBounds);
                }

                if (Input.GetKeyDown(KeyCode.X))
                {
                    InteractTools.ToggleSpace();
                }

                if (Input.GetKeyDown(KeyCode.F))
                {
                    RuntimeSceneCameraController.Instance.FrameSelection();
                }

                // CanUndo is checked first, so Ctrl+Z does nothing when the undo history is empty.
                if (UndoManager.CanUndo && Input.GetKeyDown(KeyCode.Z) && GetActionKey())
                {
                    UndoManager.UndoLast();
                }

                if (Input.GetKeyDown(KeyCode.Backspace) || Input.GetKeyDown(KeyCode.Delete))
                {
                    // Delete and Backspace act only while an object is selected.
                    if (RuntimeObjectSelection.ActiveObject)
                    {
                        RuntimeObjectSelection.DeleteSelection();
                    }
                }

                if (Input.GetKeyDown(KeyCode.D) && GetActionKey())
                {
                    RuntimeObjectSelection.DuplicateSelection();
                }
            }            
        }
    }

    /// <summary>
    /// Either Control key counts as the action modifier.
    /// </summary>
    private bool GetActionKey()
    {
        return (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl));
    }
}
