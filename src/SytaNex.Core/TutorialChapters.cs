namespace SytaNex;

/// <summary>Which chapter a moment in a tutorial falls into, and where each one starts.</summary>
/// <remarks>
/// All in seconds into the tutorial.
/// </remarks>
public static class TutorialChapters
{
  /// <summary>Within this many seconds of a chapter's start, going back goes to the one before it.</summary>
  public const int JustBegun = 3;

  /// <summary>The chapter the moment falls into; -1 if it falls before the first one.</summary>
  public static int IndexAt(IReadOnlyList<TutorialChapter> chapters, int at)
  {
    var index = -1;
    // Chapters must be sorted by start; the loop stops at the first one starting after the moment,
    // and an empty list gives -1.
    for (var i = 0; i < chapters.Count && chapters[i].Start <= at; i++) index = i;
    return index;
  }

  /// <summary>Where going back from a moment goes to; 0 before the first chapter.</summary>
  public static int PreviousStart(IReadOnlyList<TutorialChapter> chapters, int at)
  {
    var index = IndexAt(chapters, at);
    if (index < 0) return 0;
    // With chapters at 0 and 60, going back from 61 goes to 0 and from 65 goes to 60; the first
    // chapter always restarts itself.
    return at - chapters[index].Start < JustBegun && index > 0
      ? chapters[index - 1].Start
      : chapters[index].Start;
  }

  /// <summary>Where the next chapter starts; null when the current one is the last.</summary>
  public static int? NextStart(IReadOnlyList<TutorialChapter> chapters, int at)
  {
    var index = IndexAt(chapters, at);
    return index + 1 < chapters.Count ? chapters[index + 1].Start : null;
  }

  /// <summary>How long each chapter lasts, running to the end of the tutorial for the last one.</summary>
  public static int? Length(IReadOnlyList<TutorialChapter> chapters, int index, int duration) =>
    index + 1 < chapters.Count ? chapters[index + 1].Start - chapters[index].Start
      : duration > chapters[index].Start ? duration - chapters[index].Start : null;
}
