namespace Ixmeno.Gui.Components.AutoSizing;

/// <summary>
/// Combines several desired sizes, per axis, by sum or maximum, and passes on their change events.
/// </summary>
public class DesiredSizeMultiProvider : IDesiredSizeProvider
{
    readonly DesiredSizeMultiOperation _operation;
    readonly IDesiredSizeProvider[] _providers;

    public event EventHandler<EventArgs>? DesiredScreenWidthPotentiallyChanged;
    public event EventHandler<EventArgs>? DesiredScreenHeightPotentiallyChanged;

    public DesiredSizeMultiProvider(DesiredSizeMultiOperation operation, params IDesiredSizeProvider[] providers)
    {
        if(providers == null)
            throw new ArgumentNullException(nameof(providers));
        _operation = operation;
        // A copy, so later changes to the caller's array do not change the providers combined
        // here.
        _providers = (IDesiredSizeProvider[])providers.Clone();
        foreach(var provider in _providers)
        {
            provider.DesiredScreenWidthPotentiallyChanged += OnWidthChanged;
            provider.DesiredScreenHeightPotentiallyChanged += OnHeightChanged;
        }
    }

    public float DesiredScreenWidth
    {
        get
        {
            // With no providers the result is 0, and under the maximum, sizes below 0 come out as
            // 0.
            float result = 0;
            foreach(var provider in _providers)
                result = Combine(result, provider.DesiredScreenWidth);
            return result;
        }
    }

    public float DesiredScreenHeight
    {
        get
        {
            float result = 0;
            foreach(var provider in _providers)
                result = Combine(result, provider.DesiredScreenHeight);
            return result;
        }
    }

    /// <summary>
    /// Any operation other than Add takes the maximum.
    /// </summary>
    float Combine(float a, float b) => _operation == DesiredSizeMultiOperation.Add ? a + b : Mathx.Max(a, b);

    /// <summary>
    /// This provider is passed on as the sender, not the inner provider that changed.
    /// </summary>
    void OnWidthChanged(object? sender, EventArgs e) => DesiredScreenWidthPotentiallyChanged?.Invoke(this, EventArgs.Empty);
    void OnHeightChanged(object? sender, EventArgs e) => DesiredScreenHeightPotentiallyChanged?.Invoke(this, EventArgs.Empty);
}
