// Stand-in for Blend's System.Windows.Interactivity: behaviors, triggers and actions attached to an element.
using System;
using System.Collections.ObjectModel;
using System.Windows.Markup;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// An object that is attached to one element at a time.
    /// </summary>
    public abstract class AttachedObject : DependencyObject
    {
        public DependencyObject AssociatedObject { get; private set; }

        // Its bindings read the DataContext of the element it is attached to.
        internal override DependencyObject InheritanceParent
        {
            get { return AssociatedObject; }
        }

        public void Attach(DependencyObject dependencyObject)
        {
            if (AssociatedObject == dependencyObject)
            {
                return;
            }

            if (AssociatedObject != null)
            {
                throw new InvalidOperationException("The object is already attached to another element.");
            }

            object old = DataContext;
            AssociatedObject = dependencyObject;
            dependencyObject.ValueChanged += OnAssociatedObjectChanged;
            DataContextMoved(old);
            OnAttached();
        }

        public void Detach()
        {
            if (AssociatedObject != null)
            {
                OnDetaching();
                object old = DataContext;
                AssociatedObject.ValueChanged -= OnAssociatedObjectChanged;
                AssociatedObject = null;
                DataContextMoved(old);
            }
        }

        object DataContext
        {
            get { return GetValue(FrameworkElement.DataContextProperty); }
        }

        void OnAssociatedObjectChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == FrameworkElement.DataContextProperty)
            {
                DataContextMoved(e.OldValue);
            }
        }

        void DataContextMoved(object old)
        {
            if (!HasOwnValue(FrameworkElement.DataContextProperty) && !Equals(old, DataContext))
            {
                RaiseChanged(FrameworkElement.DataContextProperty, old, DataContext);
            }
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }

    /// <summary>
    /// Attaches its items to the owner; items added later are attached as they come.
    /// </summary>
    public class AttachableCollection<T> : Collection<T>, IAttachable where T : AttachedObject
    {
        public DependencyObject AssociatedObject { get; private set; }

        /// <summary>
        /// A second Attach to a different owner overwrites AssociatedObject here. The library's
        /// AttachableCollection throws InvalidOperationException when it is already attached
        /// elsewhere.
        /// </summary>
        public void Attach(DependencyObject owner)
        {
            AssociatedObject = owner;

            foreach (T item in this)
            {
                item.Attach(owner);
            }
        }

        public void Detach()
        {
            foreach (T item in this)
            {
                item.Detach();
            }

            AssociatedObject = null;
        }

        /// <summary>
        /// The same instance can be added twice in this stub; the second Attach returns early
        /// because the owner matches. The library throws InvalidOperationException on a duplicate
        /// item.
        /// </summary>
        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);

            if (AssociatedObject != null)
            {
                item.Attach(AssociatedObject);
            }
        }

        protected override void SetItem(int index, T item)
        {
            this[index].Detach();
            base.SetItem(index, item);

            if (AssociatedObject != null)
            {
                item.Attach(AssociatedObject);
            }
        }

        protected override void RemoveItem(int index)
        {
            this[index].Detach();
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (T item in this)
            {
                item.Detach();
            }

            base.ClearItems();
        }
    }

    internal interface IAttachable
    {
        void Attach(DependencyObject owner);
    }

    public sealed class BehaviorCollection : AttachableCollection<Behavior>
    {
    }

    public sealed class TriggerCollection : AttachableCollection<TriggerBase>
    {
    }

    public sealed class TriggerActionCollection : AttachableCollection<TriggerAction>
    {
    }

    public abstract class Behavior : AttachedObject
    {
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        /// <summary>
        /// Attaching to an element that is not a T succeeds in this stub and fails only when this
        /// getter casts it. The library's Behavior&lt;T&gt; throws InvalidOperationException at
        /// Attach instead, and so do TriggerBase&lt;T&gt; and TriggerAction&lt;T&gt;.
        /// </summary>
        protected new T AssociatedObject
        {
            get { return (T)base.AssociatedObject; }
        }
    }

    [ContentProperty("Actions")]
    public abstract class TriggerBase : AttachedObject
    {
        TriggerActionCollection _actions;

        public TriggerActionCollection Actions
        {
            get { return _actions ?? (_actions = new TriggerActionCollection()); }
        }

        protected override void OnAttached()
        {
            Actions.Attach(AssociatedObject);
        }

        protected override void OnDetaching()
        {
            Actions.Detach();
        }

        /// <summary>
        /// Invokes every action, in order.
        /// </summary>
        protected void InvokeActions(object parameter)
        {
            foreach (TriggerAction action in Actions)
            {
                action.CallInvoke(parameter);
            }
        }
    }

    public abstract class TriggerBase<T> : TriggerBase where T : DependencyObject
    {
        protected new T AssociatedObject
        {
            get { return (T)base.AssociatedObject; }
        }
    }

    public abstract class TriggerAction : AttachedObject
    {
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register("IsEnabled", typeof(bool), typeof(TriggerAction), new PropertyMetadata(true));

        public bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }

        // A disabled action is not invoked.
        internal void CallInvoke(object parameter)
        {
            if (IsEnabled)
            {
                Invoke(parameter);
            }
        }

        protected abstract void Invoke(object parameter);
    }

    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
    {
        protected new T AssociatedObject
        {
            get { return (T)base.AssociatedObject; }
        }
    }

    /// <summary>
    /// Invokes its actions when the source object (by default the associated element) raises the
    /// named event (Loaded by default), with the event's arguments; a source without that event is
    /// not listened to.
    /// </summary>
    public class EventTrigger : TriggerBase<DependencyObject>
    {
        public static readonly DependencyProperty SourceObjectProperty = DependencyProperty.Register("SourceObject", typeof(object), typeof(EventTrigger), new PropertyMetadata(OnSourceObjectChanged));

        Delegate _handler;
        object _source;

        public string EventName { get; set; }

        public object SourceObject
        {
            get { return GetValue(SourceObjectProperty); }
            set { SetValue(SourceObjectProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            Hook();
        }

        protected override void OnDetaching()
        {
            Unhook();
            base.OnDetaching();
        }

        void Hook()
        {
            _source = SourceObject ?? AssociatedObject;
            Reflection.EventInfo info = _source.GetType().GetEvent(EventName ?? "Loaded");
            // The stub ignores a source that lacks the named event and never listens to it. The
            // library's EventTrigger throws ArgumentException in that case.
            if (info == null)
            {
                return;
            }
            Reflection.ParameterInfo[] parameters = info.EventHandlerType.GetMethod("Invoke").GetParameters();
            Linq.Expressions.ParameterExpression[] args = Array.ConvertAll(parameters, p => Linq.Expressions.Expression.Parameter(p.ParameterType));
            Action<object> invoke = InvokeActions;
            _handler = Linq.Expressions.Expression.Lambda(info.EventHandlerType, Linq.Expressions.Expression.Invoke(Linq.Expressions.Expression.Constant(invoke), args[1]), args).Compile();
            info.AddEventHandler(_source, _handler);
        }

        void Unhook()
        {
            if (_handler != null)
            {
                _source.GetType().GetEvent(EventName ?? "Loaded").RemoveEventHandler(_source, _handler);
                _handler = null;
            }
        }

        static void OnSourceObjectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EventTrigger trigger = (EventTrigger)d;
            if (trigger.AssociatedObject != null)
            {
                trigger.Unhook();
                trigger.Hook();
            }
        }
    }

    /// <summary>
    /// Executes its command with the trigger's parameter (the event's arguments).
    /// </summary>
    public sealed class InvokeCommandAction : TriggerAction<DependencyObject>
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(Input.ICommand), typeof(InvokeCommandAction), null);

        public Input.ICommand Command
        {
            get { return (Input.ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        /// <summary>
        /// This stub has no CommandParameter or CommandName. The library's InvokeCommandAction
        /// passes its CommandParameter to CanExecute and Execute, not the trigger's parameter.
        /// </summary>
        protected override void Invoke(object parameter)
        {
            if (Command != null && Command.CanExecute(parameter))
            {
                Command.Execute(parameter);
            }
        }
    }

    /// <summary>
    /// The attached collections of behaviors and triggers, made on first use and attached to their element.
    /// </summary>
    public static class Interaction
    {
        public static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached("Behaviors", typeof(BehaviorCollection), typeof(Interaction), null);
        public static readonly DependencyProperty TriggersProperty = DependencyProperty.RegisterAttached("Triggers", typeof(TriggerCollection), typeof(Interaction), null);

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            return Get<BehaviorCollection>(obj, BehaviorsProperty);
        }

        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            return Get<TriggerCollection>(obj, TriggersProperty);
        }

        static T Get<T>(DependencyObject obj, DependencyProperty dp) where T : class, IAttachable, new()
        {
            T collection = (T)obj.GetValue(dp);

            if (collection == null)
            {
                collection = new T();
                obj.SetValue(dp, collection);
                collection.Attach(obj);
            }

            return collection;
        }
    }
}
