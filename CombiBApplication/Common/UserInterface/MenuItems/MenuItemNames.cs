namespace Common.UserInterface.MenuItems
{
    /// <summary>
    /// Translation keys of the items of the main menu.
    /// </summary>
    public static class MenuItemNames
    {
        public const string SaveSettings = "MenuSaveSettings";
        public const string ExportSettings = "MenuExportSettings";
        public const string ImportSettings = "MenuImportSettings";
        public const string Disconnect = "MenuDisconnect";
    }
}
