/*
 * Plain property bag for the target FreshBooks tag source settings. It holds the OAuth
 * credentials, the project list, the last work update window, the rounding and grouping options
 * and the per-project daily documents. FreshBooksHelper fills it from the source settings and
 * stores it in the instance document through ToDynamicObject. No member validates or derives
 * anything.
 */
using System;
using Oblatix.ManicTime.Shared.TimeSheet;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource.FreshBooks
{
	public class FreshBooksTagSourceSettings
	{
		FreshBooksOAuthCredentials _freshBooksOAuthCredentials;
		/// <summary>
		/// Array properties store the reference they are given, so the project array copied from
		/// the source settings is shared, not duplicated.
		/// </summary>
		FreshBooksProjectDto[] _projectModelItems;
		DateTime? _lastWorkUpdateFrom;
		DateTime? _lastWorkUpdateTo;
		/// <summary>
		/// The rounding fields are only stored; nothing here checks the precision's range or
		/// whether NeverRoundToZero is set without EnableRounding.
		/// </summary>
		bool _enableRounding;
		bool _neverRoundToZero;
		int _roundingPrecisionInMinutes;
		RoundingOption _roundingOption;
		FreshBooksSyncGroupOption _groupByOption;
	    /// <summary>
	    /// Each element is keyed by its Index, whose date and project id are recovered by splitting
	    /// on '_'.
	    /// </summary>
	    FreshBooksDailyTimeEntryPerProjectDocument[] _documents;

    public FreshBooksOAuthCredentials FreshBooksOAuthCredentials
        {
            get { return _freshBooksOAuthCredentials; }
            set { _freshBooksOAuthCredentials = value; }
        }

        public FreshBooksProjectDto[] ProjectModelItems
        {
            get { return _projectModelItems; }
            set { _projectModelItems = value; }
        }

        public DateTime? LastWorkUpdateFrom
        {
            get { return _lastWorkUpdateFrom; }
            set { _lastWorkUpdateFrom = value; }
        }

        public DateTime? LastWorkUpdateTo
        {
            get { return _lastWorkUpdateTo; }
            set { _lastWorkUpdateTo = value; }
        }

        public bool EnableRounding
        {
            get { return _enableRounding; }
            set { _enableRounding = value; }
        }

        public bool NeverRoundToZero
        {
            get { return _neverRoundToZero; }
            set { _neverRoundToZero = value; }
        }

        public int RoundingPrecisionInMinutes
        {
            get { return _roundingPrecisionInMinutes; }
            set { _roundingPrecisionInMinutes = value; }
        }

        public RoundingOption RoundingOption
        {
            get { return _roundingOption; }
            set { _roundingOption = value; }
        }

        public FreshBooksSyncGroupOption GroupByOption
        {
            get { return _groupByOption; }
            set { _groupByOption = value; }
        }

        public FreshBooksDailyTimeEntryPerProjectDocument[] Documents
        {
            get { return _documents; }
            set { _documents = value; }
        }
    }
}
