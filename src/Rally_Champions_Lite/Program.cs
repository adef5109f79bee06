namespace Rally_Champions_Lite
{
    /// <summary>
    /// Android's part of the start, and no more: it creates the main activity and calls its
    /// OnCreate with no saved state.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // Android gives the app a files folder that always exists; the game saves there.
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal, System.Environment.SpecialFolderOption.Create);
            new Activity1().Create(null);
        }
    }
}
