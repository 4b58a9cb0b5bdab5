using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using TorleTix.UI.Commands;
using TorleTix.UI.Commands.Base;
using TorleTix.UI.Helpers.Attributes;

namespace TorleTix.UI.Common.Base
{
	/// <summary>
	/// Base class of bindable view models: property change notification, and the relay commands
	/// requested with <see cref="AutoRelayCommandAttribute"/> and
	/// <see cref="AutoAsyncRelayCommandAttribute"/>.
	/// </summary>
	/// <remarks>The commands are created by reflection when the view model is constructed, so C#
	/// code may use them right after construction:
	/// <list type="bullet">
	/// <item>With <see cref="AutoRelayCommandAttribute"/> on the class, each get-only property
	/// <c>XCommand</c> of type <see cref="RelayCommand"/>, <see cref="RelayCommand{T}"/>,
	/// <see cref="AsyncRelayCommand"/> or <see cref="AsyncRelayCommand{T}"/> that is still null gets a
	/// command over the method <c>X</c> (no parameter, or one for the generic types; <c>void</c>, or
	/// <see cref="Task"/> for the asynchronous types). An optional <c>bool IsXCommandEnable()</c>
	/// method is its CanExecute.</item>
	/// <item>Each method <c>X</c> marked with one of the attributes gets a command that data binding
	/// sees as the property <c>XCommand</c> (through <see cref="ICustomTypeDescriptor"/>, which WPF
	/// binding honours); <see cref="Task"/>-returning methods get an asynchronous command.</item>
	/// </list></remarks>
	public abstract class BaseBindableViewModel : INotifyPropertyChanged, ICustomTypeDescriptor
	{
		#region Fields

		private const BindingFlags INSTANCE_MEMBERS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		/// <summary>
		/// The commands of the method-level attributes, by the property name binding uses.
		/// </summary>
		private readonly Dictionary<string, ICommand> _methodCommands = new();

		#endregion

		#region Constructors

		protected BaseBindableViewModel()
		{
			CreatePropertyCommands();
			CreateMethodCommands();
		}

		#endregion

		#region INotifyPropertyChanged

		public event PropertyChangedEventHandler? PropertyChanged;

		/// <summary>
		/// Stores <paramref name="value"/> in <paramref name="field"/> when it differs, then raises
		/// PropertyChanged and calls <paramref name="onChanged"/>.
		/// </summary>
		/// <returns><see langword="true"/> if the value changed.</returns>
		protected bool Set<T>(ref T field, T value, Action? onChanged = null, [CallerMemberName] string? propertyName = null)
		{
			if (EqualityComparer<T>.Default.Equals(field, value))
				return false;

			field = value;
			OnPropertyChanged(propertyName);
			onChanged?.Invoke();
			return true;
		}

		protected void OnPropertyChanged([CallerMemberName] string? propertyName = null) =>
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

		#endregion

		#region Command creation

		private void CreatePropertyCommands()
		{
			if (GetType().GetCustomAttribute<AutoRelayCommandAttribute>(inherit: true) is null)
				return;

			foreach (var type in GetTypeHierarchy())
			{
				foreach (var property in type.GetProperties(INSTANCE_MEMBERS))
				{
					if (!property.Name.EndsWith("Command", StringComparison.Ordinal) || property.CanWrite || property.GetIndexParameters().Length > 0)
						continue;

					// The compiler's backing field of the auto-property `XCommand { get; }`.
					var backingField = type.GetField($"<{property.Name}>k__BackingField", INSTANCE_MEMBERS);
					if (backingField is null || backingField.GetValue(this) is not null)
						continue;

					var name = property.Name[..^"Command".Length];
					var method = FindMethod(name, IsGenericCommand(property.PropertyType) ? 1 : 0);
					if (method is null || CreateCommand(property.PropertyType, method, FindPredicate(name), false) is not { } command)
						continue;

					backingField.SetValue(this, command);
				}
			}
		}

		private void CreateMethodCommands()
		{
			foreach (var method in GetTypeHierarchy().SelectMany(type => type.GetMethods(INSTANCE_MEMBERS)))
			{
				var asyncAttribute = method.GetCustomAttribute<AutoAsyncRelayCommandAttribute>();
				if ((asyncAttribute is null && method.GetCustomAttribute<AutoRelayCommandAttribute>() is null) || method.GetParameters().Length > 1)
					continue;

				var isAsync = typeof(Task).IsAssignableFrom(method.ReturnType);
				var parameterType = method.GetParameters().FirstOrDefault()?.ParameterType;
				var commandType = (isAsync, parameterType) switch
				{
					(true, null) => typeof(AsyncRelayCommand),
					(true, _) => typeof(AsyncRelayCommand<>).MakeGenericType(parameterType),
					(false, null) => typeof(RelayCommand),
					(false, _) => typeof(RelayCommand<>).MakeGenericType(parameterType),
				};

				var isExclusive = asyncAttribute is { AllowConcurrentExecutions: false };
				if (CreateCommand(commandType, method, FindPredicate(method.Name), isExclusive) is { } command)
					_methodCommands[$"{method.Name}Command"] = command;
			}
		}

		/// <summary>
		/// The view model's type and its bases up to this class, most derived first.
		/// </summary>
		private IEnumerable<Type> GetTypeHierarchy()
		{
			for (var type = GetType(); type is not null && type != typeof(BaseBindableViewModel); type = type.BaseType)
				yield return type;
		}

		private MethodInfo? FindMethod(string name, int parameterCount) =>
			GetTypeHierarchy()
				.SelectMany(type => type.GetMethods(INSTANCE_MEMBERS))
				.FirstOrDefault(method => method.Name == name && method.GetParameters().Length == parameterCount);

		/// <summary>
		/// The optional <c>bool Is{name}CommandEnable()</c> method as a delegate.
		/// </summary>
		private Func<bool>? FindPredicate(string name) =>
			FindMethod($"Is{name}CommandEnable", 0) is { } predicate && predicate.ReturnType == typeof(bool)
				? predicate.CreateDelegate<Func<bool>>(this)
				: null;

		private static bool IsGenericCommand(Type type) =>
			type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(RelayCommand<>) || type.GetGenericTypeDefinition() == typeof(AsyncRelayCommand<>));

		/// <summary>
		/// Creates a command of <paramref name="commandType"/> that calls <paramref name="method"/>.
		/// </summary>
		/// <param name="isExclusive">Whether an asynchronous command cannot execute while it runs.</param>
		/// <returns>null when the type is not a relay command type or does not fit the method.</returns>
		private ICommand? CreateCommand(Type commandType, MethodInfo method, Func<bool>? canExecute, bool isExclusive)
		{
			var isAsync = typeof(Task).IsAssignableFrom(method.ReturnType);
			// Exceptions are not wrapped, so the error dialog shows the method's own exception.
			Func<object?[]?, object?> invoke = arguments => method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, arguments, null);
			Func<object?[]?, Task> invokeAsync = arguments => invoke(arguments) as Task ?? Task.CompletedTask;

			BaseRelayAsyncCommand? asyncCommand = null;
			Func<bool>? asyncCanExecute = isExclusive
				? () => asyncCommand?.IsRunning != true && (canExecute is null || canExecute())
				: canExecute;

			if (commandType == typeof(RelayCommand) && !isAsync)
				return new RelayCommand(() => invoke(null), canExecute);

			if (commandType == typeof(AsyncRelayCommand) && isAsync)
				return asyncCommand = new AsyncRelayCommand(() => invokeAsync(null), asyncCanExecute);

			if (!commandType.IsGenericType || method.GetParameters().Length != 1)
				return null;

			var definition = commandType.GetGenericTypeDefinition();
			var factory = (definition, isAsync) switch
			{
				_ when definition == typeof(RelayCommand<>) && !isAsync => nameof(CreateRelayCommand),
				_ when definition == typeof(AsyncRelayCommand<>) && isAsync => nameof(CreateAsyncRelayCommand),
				_ => null
			};
			if (factory is null)
				return null;

			var command = (ICommand)typeof(BaseBindableViewModel)
				.GetMethod(factory, BindingFlags.Static | BindingFlags.NonPublic)!
				.MakeGenericMethod(commandType.GetGenericArguments()[0])
				.Invoke(null, [invokeAsync, asyncCanExecute])!;
			asyncCommand = command as BaseRelayAsyncCommand;
			return command;
		}

		private static RelayCommand<T> CreateRelayCommand<T>(Func<object?[]?, Task> invoke, Func<bool>? canExecute) =>
			new(parameter => invoke([parameter]), canExecute is null ? null : _ => canExecute());

		private static AsyncRelayCommand<T> CreateAsyncRelayCommand<T>(Func<object?[]?, Task> invoke, Func<bool>? canExecute) =>
			new(parameter => invoke([parameter]), canExecute is null ? null : _ => canExecute());

		#endregion

		#region ICustomTypeDescriptor

		/// <summary>
		/// The view model's own properties plus one read-only property per method-level command.
		/// </summary>
		PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[]? attributes)
		{
			var properties = TypeDescriptor.GetProperties(this, attributes, noCustomTypeDesc: true).Cast<PropertyDescriptor>();
			var commands = _methodCommands.Select(pair => new CommandPropertyDescriptor(pair.Key, pair.Value, GetType()));
			return new PropertyDescriptorCollection(properties.Concat(commands).ToArray());
		}

		PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties() => ((ICustomTypeDescriptor)this).GetProperties(null);

		AttributeCollection ICustomTypeDescriptor.GetAttributes() => TypeDescriptor.GetAttributes(this, noCustomTypeDesc: true);

		string? ICustomTypeDescriptor.GetClassName() => TypeDescriptor.GetClassName(this, noCustomTypeDesc: true);

		string? ICustomTypeDescriptor.GetComponentName() => TypeDescriptor.GetComponentName(this, noCustomTypeDesc: true);

		TypeConverter ICustomTypeDescriptor.GetConverter() => TypeDescriptor.GetConverter(this, noCustomTypeDesc: true);

		EventDescriptor? ICustomTypeDescriptor.GetDefaultEvent() => TypeDescriptor.GetDefaultEvent(this, noCustomTypeDesc: true);

		PropertyDescriptor? ICustomTypeDescriptor.GetDefaultProperty() => TypeDescriptor.GetDefaultProperty(this, noCustomTypeDesc: true);

		object? ICustomTypeDescriptor.GetEditor(Type editorBaseType) => TypeDescriptor.GetEditor(this, editorBaseType, noCustomTypeDesc: true);

		EventDescriptorCollection ICustomTypeDescriptor.GetEvents() => TypeDescriptor.GetEvents(this, noCustomTypeDesc: true);

		EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[]? attributes) => TypeDescriptor.GetEvents(this, attributes, noCustomTypeDesc: true);

		object? ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor? pd) => this;

		/// <summary>
		/// A read-only property that returns a method-level command.
		/// </summary>
		private sealed class CommandPropertyDescriptor(string name, ICommand command, Type componentType)
			: PropertyDescriptor(name, null)
		{
			public override Type ComponentType => componentType;

			public override Type PropertyType => command.GetType();

			public override bool IsReadOnly => true;

			public override object GetValue(object? component) => command;

			public override void SetValue(object? component, object? value) => throw new NotSupportedException();

			public override bool CanResetValue(object component) => false;

			public override void ResetValue(object component) => throw new NotSupportedException();

			public override bool ShouldSerializeValue(object component) => false;
		}

		#endregion
	}
}
