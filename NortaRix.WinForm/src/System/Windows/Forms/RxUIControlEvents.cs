/*
 * Exposes custom events of UISlider, UIStateButton and UITabControl as observables, on top of the
 * base Rx event classes for standard control events. Each property uses Observable.FromEvent to
 * attach a handler on subscribe and detach it on dispose. The sender is dropped and only the event
 * args are pushed.
 */
using System;
using System.Reactive.Linq;

namespace System.Windows.Forms;

/// <summary>
/// 滑块控件的响应式事件
/// </summary>
public class RxUISliderEvents : RxControlEvents
{
    private readonly UISlider _data;

    public RxUISliderEvents(UISlider data) : base(data)
    {
        _data = data;
    }

    /// <summary>
    /// Every property access builds a new observable. Nothing is attached to the slider until it is
    /// subscribed, and each subscriber adds its own handler.
    /// </summary>
    public IObservable<EventArgs> DiffValueChanged => Observable.FromEvent<EventHandler, EventArgs>(
        eventHandler => (sender, e) => eventHandler(e),
        x => _data.DiffValueChanged += x,
        x => _data.DiffValueChanged -= x);

    public IObservable<EventArgs> ValueChanged => Observable.FromEvent<EventHandler, EventArgs>(
        eventHandler => (sender, e) => eventHandler(e),
        x => _data.ValueChanged += x,
        x => _data.ValueChanged -= x);
}

/// <summary>
/// 状态按钮的响应式事件
/// </summary>
public class RxUIStateButtonEvents : RxButtonEvents
{
    private readonly UIStateButton _data;

    public RxUIStateButtonEvents(UIStateButton data) : base(data)
    {
        _data = data;
    }

    /// <summary>
    /// The StateEventArgs instance is passed through unchanged, so subscribers see the state
    /// carried by the button's event.
    /// </summary>
    public IObservable<StateEventArgs> StateChanged => Observable.FromEvent<EventHandler<StateEventArgs>, StateEventArgs>(
        eventHandler => (sender, e) => eventHandler(e),
        x => _data.StateChanged += x,
        x => _data.StateChanged -= x);

    public IObservable<StateButtonEventArgs> StateClick => Observable.FromEvent<EventHandler<StateButtonEventArgs>, StateButtonEventArgs>(
        eventHandler => (sender, e) => eventHandler(e),
        x => _data.StateClick += x,
        x => _data.StateClick -= x);
}

/// <summary>
/// 选项卡控件的响应式事件
/// </summary>
public class RxUITableControl : RxTabControlEvents
{
    private readonly UITabControl _data;

    public RxUITableControl(UITabControl data) : base(data)
    {
        _data = data;
    }

    /// <summary>
    /// Fires only when the tab control raises ItemDrawEvent, pushing the IndexPaintEventArgs to
    /// subscribers.
    /// </summary>
    public IObservable<IndexPaintEventArgs> ItemDrawEvent => Observable.FromEvent<EventHandler<IndexPaintEventArgs>, IndexPaintEventArgs>(
        eventHandler => (sender, e) => eventHandler(e),
        x => _data.ItemDrawEvent += x,
        x => _data.ItemDrawEvent -= x);
}
