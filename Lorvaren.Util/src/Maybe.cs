using System;

namespace Lorvaren.Util
{
    /// <summary>
    /// A value that may or may not be present.
    /// </summary>
    public readonly struct Maybe<T> : IEquatable<Maybe<T>>
    {
        public static readonly Maybe<T> Nothing = default;

        private readonly T _value;

        public bool HasValue { get; }

        public Maybe(T value)
        {
            _value = value;
            HasValue = value != null;
        }

        public T Value => HasValue ? _value : throw new InvalidOperationException($"Maybe<{typeof(T).Name}> has no value.");

        public TResult Match<TResult>(Func<T, TResult> some, Func<TResult> none) => HasValue ? some(_value) : none();

        public void Match(Action<T> some)
        {
            if (HasValue)
                some(_value);
        }

        public void IfHasValue(Action<T> action) => Match(action);

        public Maybe<TResult> Select<TResult>(Func<T, TResult> selector) => HasValue ? Maybe.Create(selector(_value)) : Maybe<TResult>.Nothing;

        public Maybe<TResult> OfType<TResult>() => HasValue && _value is TResult result ? Maybe.Create(result) : Maybe<TResult>.Nothing;

        public T ToValueOrDefault() => HasValue ? _value : default;

        public T ToValueOrDefault(Func<T> defaultValueProvider) => HasValue ? _value : defaultValueProvider();

        public T ToValueOrThrow(Func<Exception> exceptionProvider) => HasValue ? _value : throw exceptionProvider();

        public bool Equals(Maybe<T> other) => HasValue == other.HasValue && (!HasValue || Equals(_value, other._value));

        public override bool Equals(object obj) => obj is Maybe<T> other && Equals(other);

        public override int GetHashCode() => HasValue ? _value.GetHashCode() : 0;

        public static bool operator ==(Maybe<T> left, Maybe<T> right) => left.Equals(right);

        public static bool operator !=(Maybe<T> left, Maybe<T> right) => !left.Equals(right);

        public override string ToString() => HasValue ? $"Some({_value})" : "Nothing";
    }

    public static class Maybe
    {
        public static Maybe<T> Create<T>(T value) => new Maybe<T>(value);

        public static Maybe<T> ToMaybe<T>(this T value) => new Maybe<T>(value);

        public static T? ToNullable<T>(this Maybe<T> maybe) where T : struct => maybe.HasValue ? maybe.Value : (T?)null;
    }
}
