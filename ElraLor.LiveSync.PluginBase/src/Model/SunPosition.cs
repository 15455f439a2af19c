/*
 * Empty abstract base record for sun position types.
 */
namespace ElraLor.LiveSync.PluginBase.Model;

public abstract record SunPosition;
