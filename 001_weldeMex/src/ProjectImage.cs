namespace weldeMex
{
    /// <summary>
    /// Индексы значков узлов проекта в Images.ImageList.
    /// </summary>
    public enum ProjectImage
    {
        integerItem = 0,
        floatItem = 1,
        boolItem = 2,
        stringItem = 3,
        dateTimeItem = 4,
        folderClosed = 6,
        device = 8,
        graphicsViewer = 20,
        nothing = 24
    }

    /// <summary>
    /// Индексы значков узлов ретранслятора в Images.ImageList.
    /// </summary>
    public enum TreeIcon
    {
        Retranslator = 11,
        Object = 14,
        ComponentClient = 15,
        Components = 16,
        RouteFolder = 16,
        Route = 17
    }

    /// <summary>
    /// Индексы стилей дерева проекта (ModulesTree.init добавляет серый и красный).
    /// </summary>
    public enum StyleType
    {
        Modified = 1
    }
}
