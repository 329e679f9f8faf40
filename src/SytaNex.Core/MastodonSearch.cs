/*
 * Holds the list of statuses found by a search, exposed read-only.
 */
using System.Collections.Generic;

namespace SytaNex;

internal sealed record MastodonSearch(IReadOnlyList<MastodonStatus> Statuses);
