namespace Ixmeno.Gui.Components.Toggles;

/// <summary>
/// The toggles bound to targets. Assigning a toggle sets the target's SelfActive at once and on
/// every later change of the toggle; assigning null, or another toggle, releases the old binding.
/// </summary>
public class ComponentToggleCollection
{
    readonly Dictionary<IToggleTarget, Binding> _bindings = new();

    public IToggle? this[IToggleTarget target]
    {
        get => _bindings.TryGetValue(target, out var binding) ? binding.Toggle : null;
        set
        {
            if(target == null)
                throw new ArgumentNullException(nameof(target));
            if(_bindings.Remove(target, out var oldBinding))
                oldBinding.Release();
            if(value != null)
            {
                var binding = new Binding(target, value);
                _bindings.Add(target, binding);
                binding.Apply();
            }
        }
    }

    /// <summary>
    /// Sets every target from its toggle again, e.g. after settings copied onto the targets have
    /// overwritten their SelfActive.
    /// </summary>
    internal void ApplyAll()
    {
        foreach(var binding in _bindings.Values)
            binding.Apply();
    }

    class Binding
    {
        public readonly IToggleTarget Target;
        public readonly IToggle Toggle;

        public Binding(IToggleTarget target, IToggle toggle)
        {
            Target = target;
            Toggle = toggle;
            Toggle.Toggled += OnToggled;
        }

        public void Apply() => Target.SelfActive = Toggle.IsOn;

        public void Release() => Toggle.Toggled -= OnToggled;

        void OnToggled(object? sender, EventArgs e) => Apply();
    }
}
