/*
 * Identifies a node by its id together with the chain of parent paths above it, and compares paths
 * by value across the whole chain.
 */
using System;

namespace ElraLor.LiveSync.PluginBase.Model;

public class ScenePath
{
	private SceneNodeId _id;
	private ScenePath? _parent;

	public ScenePath(SceneNodeId id, ScenePath? parent)
	{
		_id = id;
		_parent = parent;
	}

	public SceneNodeId Id => _id;
	public ScenePath? Parent => _parent;

	#region Automatic

	protected bool Equals(ScenePath other)
	{
		// Parents are compared recursively, so two paths are equal only when every level matches.
		// Paths with null parents compare by id alone.
		return _id == other.Id && Equals(_parent, other.Parent);
	}

	public override bool Equals(object? obj)
	{
		if (obj is null)
		{
			return false;
		}

		if (ReferenceEquals(this, obj))
		{
			return true;
		}

		if (obj.GetType() != GetType())
		{
			return false;
		}

		return Equals((ScenePath)obj);
	}

	public override int GetHashCode()
	{
		// The parent's hash folds in recursively, which keeps the hash consistent with Equals.
		return HashCode.Combine(_parent, _id);
	}

	public static bool operator ==(ScenePath? left, ScenePath? right)
	{
		return Equals(left, right);
	}

	public static bool operator !=(ScenePath? left, ScenePath? right)
	{
		return !Equals(left, right);
	}

	#endregion
}
