namespace weldeMex.ProjectControl
{
    /// <summary>
    /// Число строк настроек модуля перед строками списков (индекс первой строки списка).
    /// </summary>
    public enum TreeIndex
    {
        GraphicViewerArchivesIndex = 1,
        ModuleParamsIndex = 9,
        MessageReceiverArchivesIndex = 10,
        MnemoViewerVisibleTimeIndex = 14
    }

    /// <summary>
    /// ID служебных узлов компьютера.
    /// </summary>
    public enum AbstracrNodeIndex
    {
        TagsFolder = 0
    }

    /// <summary>
    /// Индексы значков служебных узлов в Images.ImageList.
    /// </summary>
    public enum ModuleImageIndex
    {
        TagsFolder = 6
    }
}
