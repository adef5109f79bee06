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
            new Activity1().Create(null);
        }
    }
}
