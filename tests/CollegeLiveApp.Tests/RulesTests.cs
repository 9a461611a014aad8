/*
 * Runs CodeLibrary's text and date helpers and CacheTemplateView's field reads on inputs built in
 * place, and compares each result with a fixed expected value.
 */
using CollegeLiveApp;
using SELDEVEX;
using Xunit;

namespace CollegeLiveApp.Tests;

/// <summary>The rules the jobs rest on that need neither device nor server.</summary>
public class RulesTests
{
    [Fact]
    public void AcademicYearCodeTurnsInAugust()
    {
        var now = DateTime.Now;
        // The academic year starts in August, so from January to July the code is for the year
        // that began the previous August; each year is shown as two digits.
        int start = now.Month >= 8 ? now.Year - 2000 : now.Year - 2001;
        Assert.Equal($"{start}/{start + 1}", CodeLibrary.GetCurrentAcademicYearCode());
    }

    [Fact]
    public void DateAgeShowsOneUnitFromTheGap()
    {
        var now = DateTime.Now;
        Assert.Equal("now", CodeLibrary.DateAge(now.AddSeconds(-20), false, false));
        // Gaps are truncated, not rounded: 5.5 minutes gives 5m and 3.8 hours gives 3h.
        Assert.Equal("5m", CodeLibrary.DateAge(now.AddMinutes(-5.5), false, false));
        Assert.Equal("3h", CodeLibrary.DateAge(now.AddHours(-3.8), false, false));
        Assert.Equal("1d", CodeLibrary.DateAge(now.AddHours(-26), false, false));
        // 15 days is 2.14 weeks, shown as 2w.
        Assert.Equal("2w", CodeLibrary.DateAge(now.AddDays(-15), false, false));
        Assert.Equal("2mo", CodeLibrary.DateAge(now.AddDays(-70), false, false));
        // Passing true as the second argument adds a leading minus sign.
        Assert.Equal("-3h", CodeLibrary.DateAge(now.AddHours(-3.5), true, false));
    }

    [Fact]
    public void RemoveHtmlKeepsParagraphBreaksAndDecodesEntities()
    {
        Assert.Null(CodeLibrary.RemoveHTML(null));
        // Entities are decoded only once, so &amp;amp; becomes &amp;; each paragraph starts on a
        // new CRLF line and other tags are dropped.
        Assert.Equal("\r\nFish &amp; chips\r\nToday", CodeLibrary.RemoveHTML("<p>Fish &amp;amp; <b>chips</b></p><p class=\"x\">Today</p>"));
        Assert.Equal("a < b", CodeLibrary.RemoveHTML("a &lt; b"));
    }

    [Fact]
    public void SplitStringByCapitalLetterKeepsAcronyms()
    {
        // A run of capitals stays together as one word, and the last capital of the run starts the
        // next word.
        Assert.Equal("Student ID Number", CodeLibrary.SplitStringByCapitalLetter("StudentIDNumber"));
        Assert.Equal("Date Of Birth", CodeLibrary.SplitStringByCapitalLetter("DateOfBirth"));
    }

    [Fact]
    public void CacheTemplateViewReadsItsFieldsByIndex()
    {
        // Fields are separated by tildes and read by position: the label is at index 1, the
        // default text at 3, the list ID at 6, the width at 8, the control type at 10, the item ID
        // at 13 and the column name at 14.
        var view = new CacheTemplateView { TemplateValueData = "0~Reason~&***&~Late bus~1~0~7~25~300~1~DropDownListSingleSelect~12~1~44~String3" };
        Assert.Equal("Reason", view.TemplateLabel());
        Assert.Equal(string.Empty, view.TemplateGuideText());
        Assert.Equal("Late bus", view.TemplateDefaultText());
        Assert.True(view.TemplateCanView());
        Assert.False(view.TemplateCanEdit());
        Assert.Equal(7, view.TemplateListID());
        Assert.Equal(40, view.TemplateHeight());
        Assert.Equal(300, view.TemplateWidth());
        Assert.Equal(PageBuilderEnum.PageControlType.DropDownListSingleSelect, view.TemplateControlType());
        Assert.True(view.TemplateCanViewAction());
        Assert.False(view.TemplateCanEditAction());
        Assert.Equal(44, view.TemplateItemID());
        Assert.Equal("String3", view.SQLColumnName());
    }
}
