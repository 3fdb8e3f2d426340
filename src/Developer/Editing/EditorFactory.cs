using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using Ixmeno.Geometry;
using Ixmeno.Gui;
using Ixmeno.Gui.Components.AutoSizing;
using Ixmeno.Gui.Quick;
using Ixmeno.Gui.Quick.WidgetModifiers;
using Ixmeno.Gui.Quick.WidgetTypes;
using static Ixmeno.Gui.Quick.QuickWidgetModifiers;

namespace Ixmeno.Developer.Editing;

/// <summary>
/// Draws editors for objects in a quick gui. An object that is <see cref="IEditable"/> draws its
/// own; booleans, numbers, strings and enums get fields; collections list their elements; any
/// other object lists its members, chosen by <see cref="ReflectiveEditingAttribute"/> and
/// <see cref="EditableAttribute"/>, each in an inline row or under a header that expands it.
/// Editor state, such as which headers are expanded, is kept in gui variables under the path of
/// the value.
/// </summary>
public class EditorFactory
{
    /// <summary>
    /// The indent of an expanded value under its header.
    /// </summary>
    private const float IndentWidth = 12;

    private static readonly QuickWidgetType<ToggleButton> CheckBoxType = new(() =>
    {
        var checkBox = new ToggleButton(ToggleButton.Style.Check);
        checkBox.AutoSize.AutoHeightMode = AutoSizeMode.Enable;
        return checkBox;
    });

    private readonly Dictionary<(Type, bool), EditableMember[]> _members = new();
    private readonly Dictionary<(Type, bool), MethodInfo[]> _invokables = new();
    private readonly Dictionary<(Type, bool), Type[]> _creatableTypes = new();

    /// <summary>
    /// Lets reference values be opened in windows of their own, from their row's context menu.
    /// </summary>
    public bool AllowPopouts { get; set; }

    /// <summary>
    /// A window editing the object. A struct is edited as a copy.
    /// </summary>
    public WindowBox CreateEditorWindow(object obj)
    {
        if (obj is null)
        {
            throw new ArgumentNullException(nameof(obj));
        }

        var window = new WindowBox
        {
            Size = new Vector2(320, 400),
            TitleText = obj.GetType().Name
        };
        var scrollBox = new QuickScrollBox(gui => obj = OnEditorGui(gui, null, obj, "", EditorFlags.None) ?? obj)
        {
            AnchorRect = AnchorPresets.Fill
        };
        scrollBox.Children.LayoutAlgorithm = LayoutAlgorithms.StretchTopToBottom;
        window.AddChild(scrollBox);
        return window;
    }

    /// <summary>
    /// How the editor of obj is placed in its owner's editor. checkEditable lets an
    /// <see cref="IEditable"/> obj answer for itself; an IEditable calls this with false to get
    /// the answer for its members. includeInherited counts the members of type's base types too.
    /// </summary>
    public EditorFormFactor GetEditorFormFactor(Type type, MemberInfo? member, object? obj, string curPath, EditorFlags flags, bool checkEditable = false, bool includeInherited = true)
    {
        if (type is null)
        {
            throw new ArgumentNullException(nameof(type));
        }

        if (checkEditable && obj is IEditable editable)
        {
            return editable.GetEditorFormFactor(this, member, curPath, flags) ?? EditorFormFactor.Inline;
        }

        if (obj is null || IsSimple(obj))
        {
            return EditorFormFactor.Inline;
        }

        if (obj is IEnumerable)
        {
            return EditorFormFactor.ExpandableBelowOrPopout;
        }

        return GetMembers(type, includeInherited).Length > 0 || GetInvokables(type, includeInherited).Length > 0
            ? EditorFormFactor.ExpandableBelowOrPopout
            : EditorFormFactor.Inline;
    }

    /// <summary>
    /// Draws the editor of obj, a value of type, and returns its new value. checkEditable lets an
    /// <see cref="IEditable"/> obj draw itself; an IEditable calls this with false to have its
    /// members drawn. includeInherited shows the members of type's base types too.
    /// </summary>
    public object? OnEditorGui(QuickGui gui, Type type, MemberInfo? member, object? obj, string curPath, EditorFlags flags, bool checkEditable = false, bool includeInherited = true)
    {
        if (gui is null)
        {
            throw new ArgumentNullException(nameof(gui));
        }

        if (type is null)
        {
            throw new ArgumentNullException(nameof(type));
        }

        if (checkEditable && obj is IEditable editable)
        {
            return editable.OnEditorGui(gui, this, member, curPath, flags);
        }

        switch (obj)
        {
            case null:
                gui.Label("null", TextAlignLeft);
                return null;
            case bool value:
                return CheckBox(gui, value, flags);
            case string text:
                var style = GetEditable(member)?.MultiLine == true ? TextEditField.Style.MultiLine : TextEditField.Style.SingleLine;
                return gui.TextEditField(style, text, flags.ReadOnly());
            case Enum value:
                return EnumEditor(gui, value, flags);
            case IEnumerable collection:
                return CollectionEditor(gui, member, collection, curPath, flags);
        }

        if (IsNumber(obj))
        {
            return NumberEditor(gui, member, obj, flags);
        }

        return MembersEditor(gui, type, obj, curPath, flags, includeInherited);
    }

    /// <summary>
    /// Draws the editor of obj as its own type, letting an <see cref="IEditable"/> draw itself.
    /// </summary>
    public object? OnEditorGui(QuickGui gui, MemberInfo? member, object? obj, string curPath, EditorFlags flags)
        => OnEditorGui(gui, obj?.GetType() ?? typeof(object), member, obj, curPath, flags, true, true);

    private static bool IsSimple(object obj) => obj is bool or string or Enum || IsNumber(obj);

    private static bool IsNumber(object obj) => obj is byte or sbyte or short or ushort or int or uint or long or ulong or float or double or decimal;

    private static EditableAttribute? GetEditable(MemberInfo? member)
        => member is null ? null : (EditableAttribute?)Attribute.GetCustomAttribute(member, typeof(EditableAttribute), true);

    private static bool CheckBox(QuickGui gui, bool value, EditorFlags flags)
    {
        IQuickGui quickGui = gui;
        if (quickGui.Phase == QuickGuiPhase.Declaration)
        {
            quickGui.DeclareWidget(CheckBoxType, flags.ReadOnly()).IsSelected = value;
            return value;
        }

        if (quickGui.TryRetrieveWidget(CheckBoxType, out var checkBox, flags.ReadOnly()) && checkBox.IsSelected != value)
        {
            quickGui.InvalidateFutureRetrievals();
            return checkBox.IsSelected;
        }

        return value;
    }

    /// <summary>
    /// A menu button showing the value: radio items pick one value, or check items switch the
    /// flags of a [Flags] enum.
    /// </summary>
    private static object EnumEditor(QuickGui gui, Enum value, EditorFlags flags)
    {
        Type enumType = value.GetType();
        bool isFlags = enumType.IsDefined(typeof(FlagsAttribute), false);
        ulong bits = EnumBits(value);
        object result = value;
        using (gui.MenuCategory(value.ToString(), flags.ReadOnly()))
        {
            foreach (Enum option in Enum.GetValues(enumType))
            {
                ulong optionBits = EnumBits(option);
                if (!isFlags)
                {
                    if (gui.MenuToggleItem(ToggleButton.Style.Radio, option.ToString(), value.Equals(option)))
                    {
                        result = option;
                    }
                }
                else if (optionBits == 0)
                {
                    if (gui.MenuToggleItem(ToggleButton.Style.Check, option.ToString(), bits == 0))
                    {
                        result = option;
                    }
                }
                else
                {
                    bool isSet = (bits & optionBits) == optionBits;
                    if (gui.MenuToggleItem(ToggleButton.Style.Check, option.ToString(), isSet))
                    {
                        result = Enum.ToObject(enumType, isSet ? bits & ~optionBits : bits | optionBits);
                    }
                }
            }
        }

        return result;
    }

    private static ulong EnumBits(Enum value)
        => Type.GetTypeCode(Enum.GetUnderlyingType(value.GetType())) == TypeCode.UInt64
            ? Convert.ToUInt64(value)
            : unchecked((ulong)Convert.ToInt64(value));

    /// <summary>
    /// A number field of the value's type, or a slider when the member is [Ranged] with a slider.
    /// A ranged value is kept between the range's ends.
    /// </summary>
    private static object NumberEditor(QuickGui gui, MemberInfo? member, object value, EditorFlags flags)
    {
        var ranged = member is null ? null : (RangedAttribute?)Attribute.GetCustomAttribute(member, typeof(RangedAttribute), true);
        var readOnly = flags.ReadOnly();
        Type numberType = value.GetType();
        bool isInteger = value is not (float or double or decimal);

        if (ranged is { HasSlider: true })
        {
            float current = Convert.ToSingle(value);
            float step = ranged.SliderInterval > 0 ? ranged.SliderInterval : (ranged.Max - ranged.Min) / 100;
            float slid = gui.HorizontalScrollBar(current, MinValue(ranged.Min), MaxValue(ranged.Max), IncrementAmount(step), PageSize(step * 10), ShowValueText, ValueTextFormat(isInteger ? "0" : "0.00"), readOnly);
            if (slid.Equals(current))
            {
                return value;
            }

            if (ranged.SliderInterval > 0)
            {
                slid = MathF.Round(slid / ranged.SliderInterval) * ranged.SliderInterval;
            }

            return Convert.ChangeType(Math.Clamp(slid, ranged.Min, ranged.Max), numberType);
        }

        object edited = value switch
        {
            byte v => gui.ByteEditField(v, readOnly),
            sbyte v => gui.SByteEditField(v, readOnly),
            short v => gui.Int16EditField(v, readOnly),
            ushort v => gui.UInt16EditField(v, readOnly),
            int v => gui.Int32EditField(v, readOnly),
            uint v => gui.UInt32EditField(v, readOnly),
            long v => gui.Int64EditField(v, readOnly),
            ulong v => gui.UInt64EditField(v, readOnly),
            float v => gui.SingleEditField(v, readOnly),
            double v => gui.DoubleEditField(v, readOnly),
            decimal v => gui.DecimalEditField(v, readOnly),
            _ => value
        };

        if (ranged is not null && !edited.Equals(value))
        {
            double number = Convert.ToDouble(edited);
            if (number < ranged.Min || number > ranged.Max)
            {
                edited = Convert.ChangeType(Math.Clamp(number, ranged.Min, ranged.Max), numberType);
            }
        }

        return edited;
    }

    /// <summary>
    /// One row per element. A writable list lets its elements be replaced and, when its size can
    /// change, removed (from the row's context menu) and added.
    /// </summary>
    private object CollectionEditor(QuickGui gui, MemberInfo? member, IEnumerable collection, string curPath, EditorFlags flags)
    {
        var list = collection as IList;
        bool canWrite = list is not null && !list.IsReadOnly && (flags & EditorFlags.ReadOnly) == 0;
        bool canResize = canWrite && !list!.IsFixedSize;
        bool elementsPolymorphic = GetEditable(member)?.ElementsPolymorphic == true;
        Type elementType = GetElementType(collection.GetType());
        // Other collections are copied first, so no enumerator stays open while the rows are
        // drawn.
        IList elements = list ?? collection.Cast<object?>().ToList();
        EditorFlags elementFlags = canWrite ? flags : flags | EditorFlags.ReadOnly;

        int removeIndex = -1;
        for (int i = 0; i < elements.Count; i++)
        {
            object? element = elements[i];
            object? newElement = ValueRow(gui, $"[{i}]", elementType, null, element, $"{curPath}[{i}]", elementFlags, elementsPolymorphic, !elementType.IsValueType, canResize, out bool remove);
            if (remove)
            {
                removeIndex = i;
            }
            else if (canWrite && !Equals(newElement, element))
            {
                list![i] = newElement;
            }
        }

        if (canResize)
        {
            object? added = AddButton(gui, elementType, elementsPolymorphic, out bool add);
            if (add)
            {
                list!.Add(added);
                ((IQuickGui)gui).InvalidateFutureRetrievals();
            }
        }

        if (removeIndex >= 0)
        {
            list!.RemoveAt(removeIndex);
            ((IQuickGui)gui).InvalidateFutureRetrievals();
        }

        return collection;
    }

    /// <summary>
    /// A button adding a new element, or a menu of the element types to add.
    /// </summary>
    private object? AddButton(QuickGui gui, Type elementType, bool polymorphic, out bool add)
    {
        add = false;
        object? added = null;
        Type[] types = GetCreatableTypes(elementType, polymorphic);
        if (polymorphic)
        {
            using (gui.MenuCategory("Add"))
            {
                foreach (Type type in types)
                {
                    if (gui.MenuItem(type.Name))
                    {
                        added = CreateValue(type);
                        add = true;
                    }
                }
            }
        }
        else if (types.Length > 0 && gui.Button("Add"))
        {
            added = CreateValue(types[0]);
            add = true;
        }

        return added;
    }

    /// <summary>
    /// The member rows of a plain object, then a button for each invokable method.
    /// </summary>
    private object MembersEditor(QuickGui gui, Type type, object obj, string curPath, EditorFlags flags, bool includeInherited)
    {
        EditableMember[] members = GetMembers(type, includeInherited);
        MethodInfo[] invokables = GetInvokables(type, includeInherited);
        if (members.Length == 0 && invokables.Length == 0)
        {
            gui.Label(obj.ToString() ?? type.Name, TextAlignLeft);
            return obj;
        }

        bool readOnly = (flags & EditorFlags.ReadOnly) != 0;
        foreach (EditableMember member in members)
        {
            object? value;
            try
            {
                value = member.GetValue(obj);
            }
            catch (Exception e)
            {
                // A getter that throws is shown with its message instead of an editor.
                using (gui.InlineLabelLayout(member.Name))
                {
                    gui.Label((e.InnerException ?? e).Message, TextAlignLeft);
                }

                continue;
            }

            // Without a setter, a reference value can still be edited in place; a struct or
            // string cannot.
            bool canSet = member.CanWrite && !readOnly;
            bool editableInPlace = value is not null && !value.GetType().IsValueType && value is not string;
            EditorFlags memberFlags = canSet || editableInPlace ? flags : flags | EditorFlags.ReadOnly;
            var editable = member.Editable;
            bool nullable = editable?.Nullable == true || Nullable.GetUnderlyingType(member.Type) is not null;
            object? newValue = ValueRow(gui, member.Name, member.Type, member.Member, value, $"{curPath}/{member.Member.Name}", memberFlags,
                canSet && editable?.Polymorphic == true, canSet && nullable, false, out _);
            if (canSet && !Equals(newValue, value))
            {
                member.SetValue(obj, newValue);
            }
        }

        foreach (MethodInfo method in invokables)
        {
            if (gui.Button(method.GetCustomAttribute<InvokableAttribute>(true)?.Name ?? method.Name))
            {
                method.Invoke(obj, null);
            }
        }

        return obj;
    }

    /// <summary>
    /// A labelled value: inline in its row, or under a header button that expands it. Replacing
    /// the value (polymorphic, nullable), removing it and opening it in a window are offered in
    /// the row's context menu.
    /// </summary>
    private object? ValueRow(QuickGui gui, string name, Type declaredType, MemberInfo? member, object? value, string path, EditorFlags flags, bool polymorphic, bool nullable, bool removable, out bool remove)
    {
        remove = false;
        bool readOnly = (flags & EditorFlags.ReadOnly) != 0;
        object? replacement = null;
        bool replaced = false;
        bool popout = AllowPopouts && !readOnly && value is not null && !value.GetType().IsValueType && value is not string && gui.Root is GuiRoot;
        Type[] types = polymorphic || nullable ? GetCreatableTypes(declaredType, polymorphic) : Array.Empty<Type>();
        bool hasMenu = !readOnly && (types.Length > 0 || nullable || removable) || popout;

        ContextMenuRef? menu = null;
        if (hasMenu)
        {
            using (gui.ContextMenu(out var contextMenu))
            {
                menu = contextMenu;
                if (!readOnly && nullable && gui.MenuToggleItem(ToggleButton.Style.Radio, "null", value is null) && value is not null)
                {
                    replacement = null;
                    replaced = true;
                }

                foreach (Type type in readOnly ? Array.Empty<Type>() : types)
                {
                    if (gui.MenuToggleItem(ToggleButton.Style.Radio, type.Name, value?.GetType() == type) && value?.GetType() != type)
                    {
                        replacement = CreateValue(type);
                        replaced = true;
                    }
                }

                if (!readOnly && removable && gui.MenuItem("Remove"))
                {
                    remove = true;
                }

                if (popout && gui.MenuItem("Open in Window"))
                {
                    OpenWindow((GuiRoot)gui.Root, value!);
                }
            }
        }

        // A boxed struct is edited in place by its own editor, so the editor gets a copy and the
        // caller can still compare the result with the old value.
        object? edited = RuntimeHelpers.GetObjectValue(value);
        object? newValue;
        Type valueType = value?.GetType() ?? declaredType;
        var rowModifiers = menu is null
            ? new IQuickWidgetModifier<LayoutBox>[] { WidgetPadding(0, 0) }
            : new IQuickWidgetModifier<LayoutBox>[] { WidgetPadding(0, 0), menu, EditorHelpers.ContextMenuTooltip };
        if (GetEditorFormFactor(valueType, member, value, path, flags, true, true) == EditorFormFactor.Inline)
        {
            using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, rowModifiers))
            using (gui.InlineLabelLayout(name))
            {
                newValue = OnEditorGui(gui, valueType, member, edited, path, flags, true, true);
            }
        }
        else
        {
            using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, rowModifiers))
            {
                var expanded = gui.GetVariable<bool>(path + ".expanded");
                if (gui.Button($"{(expanded ? "-" : "+")} {name} ({valueType.Name})"))
                {
                    expanded.Value = !expanded.Value;
                    // What follows changes with the header, so it is not read back this frame.
                    ((IQuickGui)gui).InvalidateFutureRetrievals();
                }

                newValue = value;
                if (expanded)
                {
                    using (gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, WidgetPadding(0, 0)))
                    {
                        gui.Label("", Dock(DockMode.Left), Width(IndentWidth));
                        newValue = OnEditorGui(gui, valueType, member, edited, path, flags, true, true);
                    }
                }
            }
        }

        if (replaced)
        {
            ((IQuickGui)gui).InvalidateFutureRetrievals();
            return replacement;
        }

        return newValue;
    }

    private void OpenWindow(GuiRoot root, object value)
    {
        var window = CreateEditorWindow(value);
        window.Location = root.UIMouseLocation;
        root.AddChild(window);
        window.CloseButton.Clicked += (_, _) => root.RootWidget.Children.Remove(window);
    }

    private static object? CreateValue(Type type) => type == typeof(string) ? "" : Activator.CreateInstance(type);

    /// <summary>
    /// The element type of an array or generic collection; object for others.
    /// </summary>
    private static Type GetElementType(Type collectionType)
    {
        if (collectionType.IsArray)
        {
            return collectionType.GetElementType()!;
        }

        foreach (Type iface in collectionType.GetInterfaces().Prepend(collectionType))
        {
            if (iface.IsGenericType && iface.GetGenericTypeDefinition() == typeof(IEnumerable<>))
            {
                return iface.GetGenericArguments()[0];
            }
        }

        return typeof(object);
    }

    /// <summary>
    /// The types a new value of the declared type can be made of: the type itself, or with
    /// polymorphic every loaded concrete type assignable to it, that has a parameterless
    /// constructor (or is a struct or string).
    /// </summary>
    private Type[] GetCreatableTypes(Type declaredType, bool polymorphic)
    {
        declaredType = Nullable.GetUnderlyingType(declaredType) ?? declaredType;
        if (!_creatableTypes.TryGetValue((declaredType, polymorphic), out var types))
        {
            IEnumerable<Type> candidates = polymorphic
                ? AppDomain.CurrentDomain.GetAssemblies().SelectMany(GetLoadableTypes).Where(declaredType.IsAssignableFrom)
                : new[] { declaredType };
            types = candidates
                .Where(t => !t.IsAbstract && !t.IsInterface && !t.ContainsGenericParameters
                            && (t.IsValueType || t == typeof(string) || t.GetConstructor(Type.EmptyTypes) is not null))
                .OrderBy(t => t.Name)
                .ToArray();
            _creatableTypes[(declaredType, polymorphic)] = types;
        }

        return types;
    }

    private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
    {
        try
        {
            return assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException e)
        {
            return e.Types.Where(t => t is not null)!;
        }
    }

    /// <summary>
    /// The edited fields and properties of the type, base types' first: with
    /// ReflectiveEditing(Explicit = true) those marked [Editable], otherwise also every public
    /// field and public readable property.
    /// </summary>
    private EditableMember[] GetMembers(Type type, bool includeInherited)
    {
        if (_members.TryGetValue((type, includeInherited), out var members))
        {
            return members;
        }

        bool isExplicit = type.GetCustomAttribute<ReflectiveEditingAttribute>(true)?.Explicit == true;
        var found = new List<EditableMember>();
        var names = new HashSet<string>();
        const BindingFlags Binding = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
        foreach (Type level in GetTypeLevels(type, includeInherited))
        {
            foreach (FieldInfo field in level.GetFields(Binding))
            {
                var editable = GetEditable(field);
                if ((editable is not null || !isExplicit && field.IsPublic) && names.Add(field.Name))
                {
                    found.Add(new EditableMember(field, editable));
                }
            }

            foreach (PropertyInfo property in level.GetProperties(Binding))
            {
                // An override keeps the place and attributes of the property it overrides.
                var editable = GetEditable(property);
                if (property.GetIndexParameters().Length == 0 && property.GetMethod is not null
                    && (editable is not null || !isExplicit && property.GetMethod.IsPublic) && names.Add(property.Name))
                {
                    found.Add(new EditableMember(property, editable));
                }
            }
        }

        members = found.ToArray();
        _members[(type, includeInherited)] = members;
        return members;
    }

    /// <summary>
    /// The parameterless methods marked [Invokable].
    /// </summary>
    private MethodInfo[] GetInvokables(Type type, bool includeInherited)
    {
        if (!_invokables.TryGetValue((type, includeInherited), out var methods))
        {
            methods = GetTypeLevels(type, includeInherited)
                .SelectMany(level => level.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                .Where(m => m.IsDefined(typeof(InvokableAttribute), true) && m.GetParameters().Length == 0)
                .ToArray();
            _invokables[(type, includeInherited)] = methods;
        }

        return methods;
    }

    /// <summary>
    /// The type, or with includeInherited the type and its base types from the base down.
    /// </summary>
    private static IEnumerable<Type> GetTypeLevels(Type type, bool includeInherited)
    {
        if (!includeInherited)
        {
            return new[] { type };
        }

        var levels = new List<Type>();
        for (Type? level = type; level is not null && level != typeof(object) && level != typeof(ValueType); level = level.BaseType)
        {
            levels.Insert(0, level);
        }

        return levels;
    }

    /// <summary>
    /// A field or property shown in the editor.
    /// </summary>
    private sealed class EditableMember
    {
        public EditableMember(MemberInfo member, EditableAttribute? editable)
        {
            Member = member;
            Editable = editable;
            Name = editable?.Name ?? member.Name;
            switch (member)
            {
                case FieldInfo field:
                    Type = field.FieldType;
                    CanWrite = !field.IsInitOnly && !field.IsLiteral;
                    break;
                case PropertyInfo property:
                    Type = property.PropertyType;
                    CanWrite = property.SetMethod is { IsPublic: true };
                    break;
                default:
                    throw new ArgumentException($"'{member.Name}' is not a field or property.", nameof(member));
            }
        }

        public MemberInfo Member { get; }
        public EditableAttribute? Editable { get; }
        public string Name { get; }
        public Type Type { get; }
        public bool CanWrite { get; }

        public object? GetValue(object obj) => Member is FieldInfo field ? field.GetValue(obj) : ((PropertyInfo)Member).GetValue(obj);

        public void SetValue(object obj, object? value)
        {
            if (Member is FieldInfo field)
            {
                field.SetValue(obj, value);
            }
            else
            {
                ((PropertyInfo)Member).SetValue(obj, value);
            }
        }
    }
}
