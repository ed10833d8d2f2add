namespace Document_Viewer.Views
{
    /// <summary>
    /// The one home page: ProgramMainWindow creates it and the Back commands open it again.
    /// </summary>
    public static class GetHomeObject
    {
        public static HomePagee HomeViewObject { get; set; }
    }
}
