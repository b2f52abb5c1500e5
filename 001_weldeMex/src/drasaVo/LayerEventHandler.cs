namespace weldeMex.drasaVo
{
    public delegate void LayerEventHandler(object sender, LayerEventArgs e);

    public delegate void LayerCancelEventHandler(object sender, LayerCancelEventArgs e);
}
