/*
 * Guard helpers that throw when a condition or argument check fails and otherwise return, often
 * handing the checked value back so a call can sit inline in an expression. The Assert overloads
 * build their exception from a type parameter, through reflection when a message is given, or from
 * a delegate. The IsAssignable overloads chain from a value to its runtime type and end in
 * Type.IsAssignableFrom.
 */
using System;
using System.Diagnostics;

/// <summary>
/// Tells the debugger to treat these helpers as non-user code.
/// </summary>
[DebuggerNonUserCode]
static class Check
{
    public static void Assert<TException>(bool condition) where TException : Exception, new()
    {
        if (condition)
        {
            return;
        }

        throw new TException();
    }

    public static void Assert<TException>(bool condition, string message) where TException : Exception, new()
    {
        if (!condition)
        {
            // Looks for a public constructor that takes one string. If TException has none, the
            // parameterless constructor is used and the message is dropped.
            var ctor = typeof(TException).GetConstructor(new[] { typeof(string) });
            
            TException ex = ctor != null ? (TException) ctor.Invoke(new[] {message}) : new TException();
            
            throw ex;
        }
    }

    public static void Assert(bool condition, ExceptionBuilder fnExceptionBuilder)
    {
        if (condition)
        {
            return;
        }

        // The builder delegate runs only on failure, so nothing is allocated when the check
        // passes.
        throw fnExceptionBuilder();

    }

    public delegate Exception ExceptionBuilder();

    public static void Assert<TException>(bool condition, string message, Exception innerException) where TException : Exception, new()
    {
        if (!condition)
        {
            var ctor = typeof(TException).GetConstructor(new[] { typeof(string), typeof(Exception) });
            
            // Needs a public (string, Exception) constructor; without one, both the message and
            // the inner exception are dropped.
            TException ex = ctor != null ? (TException)ctor.Invoke(new object[] { message, innerException }) : new TException();
            
            throw ex;
        }
    }

    /// <summary>
    /// For a non-nullable value type the null comparison is never true, so the value passes
    /// unchanged.
    /// </summary>
    public static T NotNull<T>(T value)
    {
        if (value == null)
        {
            throw new ArgumentNullException();
        }

        return value;
    }

    public static string NotEmpty(string value)
    {
        if (value == null)
        {
            throw new ArgumentNullException();
        }
        if (value.Length == 0)
        {
            throw new ArgumentOutOfRangeException();
        }

        return value;
    }

    public static System.Guid NotEmpty(System.Guid value)
    {
        if(value==System.Guid.Empty)
        {
            throw new ArgumentOutOfRangeException();
        }

        return value;
    }

    public static T[] ArraySize<T>(T[] value, int min, int max)
    {
        if (value == null)
        {
            throw new ArgumentNullException();
        }
        // Both bounds are inclusive, so with min 1 and max 4 the lengths 1 through 4 pass.
        if (value.Length < min || value.Length > max)
        {
            throw new ArgumentOutOfRangeException();
        }

        return value;
    }

    public static T IsAssignable<T>(Object value)
    {
        IsAssignable(typeof(T), value);

        return (T)value;
    }

    public static Object IsAssignable(Type toType, Object fromValue)
    {
        NotNull(toType);

        // Null passes for a reference type; for a value type, the message from Consts.ValueNull is
        // formatted with the type and thrown.
        if (fromValue == null)
        {
            if (toType.IsValueType)
            {
                var message = string.Format(Consts.ValueNull, toType);

                throw new ArgumentException(message);
            }

            return fromValue;
        }

        IsAssignable(toType, fromValue.GetType());

        return fromValue;
    }

    public static void IsAssignable(Type toType, Type fromType)
    {
        // Both types must be non-null, and the check succeeds when a fromType value could be
        // stored in a toType variable.
        var result = NotNull(toType).IsAssignableFrom(NotNull(fromType));

        if (!result)
        {
            var message = string.Format(Consts.ValueAssignment, toType, fromType);

            throw new ArgumentException(message);
        }
    }
}
