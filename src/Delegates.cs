/*
 * Declares callback signatures for confirmation, texture picks, popup drawing and undo.
 */
using UnityEngine;



public delegate void ConfirmCallback();

public delegate void OnTextureSelected(Texture2D texture);

public delegate void PopupOnGUI(Rect position, PopupDialog dialog);

public delegate void UndoDelegateObject(object obj);
