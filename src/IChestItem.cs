using System;

/// <summary>One reward shown in turn by the chest; it calls itemHidden when it is gone.</summary>
public interface IChestItem
{
    void Show(Action itemHidden);
    void Hide();
}
