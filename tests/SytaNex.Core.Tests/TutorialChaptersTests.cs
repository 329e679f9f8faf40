/*
 * Checks the chapter helpers against chapters starting at 10, 60 and 120: finding the chapter at a
 * moment, stepping back or forward, and measuring a chapter's length.
 */
namespace SytaNex.Tests;

public class TutorialChaptersTests
{
    static readonly TutorialChapter[] Chapters = [new(10, "Playing"), new(60, "The schedule"), new(120, "Mastodon")];

    [Theory]
    [InlineData(5, -1)]
    [InlineData(10, 0)]
    [InlineData(119, 1)]
    [InlineData(500, 2)]
    public void FindsTheChapterAtAMoment(int at, int index) => Assert.Equal(index, TutorialChapters.IndexAt(Chapters, at));

    /// <summary>
    /// At 62, two past chapter 1's start, going back reaches 10, but at 63 it returns 60.
    /// </summary>
    [Theory]
    [InlineData(5, 0)]
    [InlineData(11, 10)]
    [InlineData(62, 10)]
    [InlineData(63, 60)]
    public void GoesBackToAChaptersStart(int at, int start) => Assert.Equal(start, TutorialChapters.PreviousStart(Chapters, at));

    [Theory]
    [InlineData(5, 10)]
    [InlineData(70, 120)]
    [InlineData(130, null)]
    public void GoesOnToTheNextChapter(int at, int? start) => Assert.Equal(start, TutorialChapters.NextStart(Chapters, at));

    /// <summary>
    /// Chapter 0 spans 60 minus 10, so 50. The last chapter runs to the duration, 300 minus 120. A
    /// zero duration gives null.
    /// </summary>
    [Theory]
    [InlineData(0, 300, 50)]
    [InlineData(2, 300, 180)]
    [InlineData(2, 0, null)]
    public void GivesAChaptersLength(int index, int duration, int? length) =>
        Assert.Equal(length, TutorialChapters.Length(Chapters, index, duration));
}
