/*
 * Builds per-type storage settings for the document database through a fluent API: the collection
 * name, how to get a document's key, id, date and timestamp, which index values to store, and how
 * stored metadata is copied back into a document. Index returns a builder that can override that
 * index's value and the document key, and can chain more indexes. Every call changes the same
 * configuration object, so the last call that sets a function wins.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq.Expressions;

namespace Shared.Storage.DocumentDb
{
    public static class DocumentConfiguration
    {
        public static DocumentConfiguration<T> Create<T>()
        {
            return new DocumentConfiguration<T>();
        }

        internal static string ToIndexValue(object value)
        {
            // DateTime uses the round-trip "o" format and any other value uses invariant-culture
            // text, so stored values don't depend on the machine culture; Convert.ToString turns
            // null into an empty string.
            return value is DateTime dateTime
                ? dateTime.ToString("o", CultureInfo.InvariantCulture)
                : Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// How documents of T are stored: collection name (default typeof(T).Name), key, id, date,
    /// timestamp, indexes and how the stored metadata is put back into a document.
    /// </summary>
    public class DocumentConfiguration<T>
    {
        /// <summary>
        /// Defaults to the type's simple name, so two configured types with the same name in
        /// different namespaces share a collection unless Name is set.
        /// </summary>
        internal string CollectionName = typeof(T).Name;
        internal Func<T, int> IdFunction;
        internal Func<T, string> KeyFunction;
        internal Func<T, DateTime> DateFunction;
        internal Func<T, string> TimestampFunction;
        internal Func<T, DocumentMetadata, T> MetadataApplier;
        internal readonly List<DocumentIndex> Indexes = new List<DocumentIndex>();

        public DocumentConfiguration<T> Name(string name)
        {
            CollectionName = name;
            return this;
        }

        /// <summary>The document's own copy of its id, used to find it when it has no key.</summary>
        public DocumentConfiguration<T> IndexSource(Func<T, int> function)
        {
            IdFunction = function;
            return this;
        }

        public DocumentConfiguration<T> MapTo<TK>(Func<T, TK> keyFunction, Func<TK, string> toKey)
        {
            // Composes the two functions. For example, keyFunction x => x.Id and toKey id => "A" +
            // id turn Id 7 into the key "A7". This replaces any key set earlier by As, and As
            // called later replaces it.
            KeyFunction = x => toKey(keyFunction(x));
            return this;
        }

        public DocumentConfiguration<T> DateSource(Func<T, DateTime> function)
        {
            DateFunction = function;
            return this;
        }

        /// <summary>The timestamp the document was read with; an update must match the stored one.</summary>
        public DocumentConfiguration<T> LastUpdatedSource(Func<T, string> function)
        {
            TimestampFunction = function;
            return this;
        }

        public DocumentConfiguration<T> ApplyMetadata(Func<T, DocumentMetadata, T> applier)
        {
            MetadataApplier = applier;
            return this;
        }

        public DocumentIndexBuilder<T, TV> Index<TV>(Expression<Func<T, TV>> expression, bool unique = false)
        {
            // Compiled once here rather than for each document.
            var selector = expression.Compile();
            var index = new DocumentIndex
            {
                Name = (expression.Body as MemberExpression)?.Member.Name ?? expression.Body.ToString(),
                Unique = unique,
                Value = x => DocumentConfiguration.ToIndexValue(selector(x))
            };
            Indexes.Add(index);
            return new DocumentIndexBuilder<T, TV>(this, index, selector);
        }

        internal T Apply(T document, DocumentMetadata metadata)
        {
            // With no applier the document comes back unchanged, so documents read back get no id
            // or timestamp from the stored row.
            return MetadataApplier == null ? document : MetadataApplier(document, metadata);
        }

        internal class DocumentIndex
        {
            public string Name;
            public bool Unique;
            public Func<T, string> Value;
        }
    }

    public class DocumentIndexBuilder<T, TV>
    {
        private readonly DocumentConfiguration<T> _configuration;
        private readonly DocumentConfiguration<T>.DocumentIndex _index;
        private readonly Func<T, TV> _selector;

        internal DocumentIndexBuilder(DocumentConfiguration<T> configuration, DocumentConfiguration<T>.DocumentIndex index, Func<T, TV> selector)
        {
            _configuration = configuration;
            _index = index;
            _selector = selector;
        }

        /// <summary>
        /// Stores the index value as toValue gives it, and makes toKey of it the document's key.
        /// </summary>
        public DocumentConfiguration<T> As(Func<TV, string> toValue, Func<TV, string> toKey)
        {
            // Replaces the index value and the document key function together; both go through the
            // same compiled selector, and the key function overrides any earlier MapTo.
            _index.Value = x => toValue(_selector(x));
            _configuration.KeyFunction = x => toKey(_selector(x));
            return _configuration;
        }

        public DocumentIndexBuilder<T, TN> Index<TN>(Expression<Func<T, TN>> expression, bool unique = false)
        {
            // Delegates to the configuration so index calls can chain; the new index is separate
            // from this one.
            return _configuration.Index(expression, unique);
        }

        public DocumentConfiguration<T> WithKeyAndTimestampProvider(Func<T, DocumentMetadata, T> provider)
        {
            // Sets the same applier as ApplyMetadata and returns the configuration, which ends the
            // index chain.
            return _configuration.ApplyMetadata(provider);
        }
    }
}
