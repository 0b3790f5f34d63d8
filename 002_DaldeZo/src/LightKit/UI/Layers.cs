using LightKit.UI;

// Layers sit in the global namespace; Screen and UIManager key them by Type.ToString().

/// <summary>
/// The lowest layer; views shown without a layer go here.
/// </summary>
[Layer(0)]
public class DefaultLayer : LayerBase
{
}

[Layer(10)]
public class TimelineUILayer : LayerBase
{
}

/// <summary>
/// The highest layer, above every other view.
/// </summary>
[Layer(20)]
public class LoadingLayer : LayerBase
{
}
