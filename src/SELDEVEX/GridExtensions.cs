namespace SELDEVEX.Builders;

public static class GridExtensions
{
    /// <summary>
    /// Sets how many grid columns the view spans and returns the view.
    /// </summary>
    public static T SetColumnSpan<T>(this T View, int ColumnSpan) where T : BindableObject
    {
        Grid.SetColumnSpan(View, ColumnSpan);
        return View;
    }
}
