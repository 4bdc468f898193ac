using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class MessageBoxTests
{
    private static Dictionary<MessageBox.ViewType, MessageBoxView> BuildViews()
    {
        EngineLoop.Reset();
        var canvas = new GameObject("Canvas");
        canvas.AddComponent<ReferencesHolder>();
        var views = new Dictionary<MessageBox.ViewType, MessageBoxView>();
        foreach (var type in new[] { MessageBox.ViewType.Boss, MessageBox.ViewType.Secretary, MessageBox.ViewType.Tutorial })
        {
            var go = new GameObject("MessageBox" + type);
            go.transform.SetParent(canvas.transform);
            views[type] = go.AddComponent<MessageBoxView>();
            go.SetActive(false);
        }
        return views;
    }

    [Fact]
    public void ShowOpensTheViewOfItsTypeAndHandsTheButtonToTheAction()
    {
        var views = BuildViews();
        int pressed = -1;

        var view = MessageBox.Show(MessageBox.ViewType.Secretary, "Statistics/DelProfile/Title",
            "Statistics/DelProfile/Info", "Statistics/DelProfile/No", "Statistics/DelProfile/Yes", null, b => pressed = b);

        Assert.Same(views[MessageBox.ViewType.Secretary], view);
        Assert.True(view.gameObject.activeSelf);
        Assert.False(views[MessageBox.ViewType.Boss].gameObject.activeSelf);
        Assert.True(MessageBox.AnyMessageActive);

        view.Close(2);
        Assert.Equal(2, pressed);
        Assert.False(MessageBox.AnyMessageActive);
    }

    [Fact]
    public void BoxWithoutButtonsClosesByItselfWithIndexZero()
    {
        var views = BuildViews();
        int pressed = -1;

        MessageBox.Show(MessageBox.ViewType.Boss, "Msg/Cheating/Title", "Msg/Cheating/Info", action: b => pressed = b);
        EngineLoop.Run(2f);
        Assert.True(MessageBox.AnyMessageActive);

        EngineLoop.Run(1.5f);
        Assert.Equal(0, pressed);
        Assert.False(views[MessageBox.ViewType.Boss].gameObject.activeSelf);
        Assert.False(MessageBox.AnyMessageActive);
    }
}
