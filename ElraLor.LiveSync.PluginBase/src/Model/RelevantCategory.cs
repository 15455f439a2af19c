namespace ElraLor.LiveSync.PluginBase.Model;

/// <summary>
/// Controls how finely a scene node is treated; Default comes first, so it is the zero value for
/// unset fields.
/// </summary>
public enum RelevantCategory
{
    /// <summary>
    /// Default category for all scene nodes. Basic/cheaper semantic.
    /// </summary>
    Default,

    /// <summary>
    /// Higher relevancy semantic for the Saul AI algorithm. This category usually requires a finer resolution.
    /// </summary>
    Interior
}
