/*
 * Opens URLs and starts programs, returning each program as an IProcess.
 */
namespace ElraLor.Abstractions.Processes;

public interface IProcessProvider
{
    void OpenUrl(string url);

    IProcess Start(string fileName, string? arguments);
}
