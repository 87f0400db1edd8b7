/*
 * Debug console module: a category name, whether that category is relevant, and its command list.
 */
using System.Collections.Generic;

public interface IDebugConsoleModule
{
    string NameAsCategory { get; }

    bool RelevantAsCategory();
    List<string> GetCommands();
}
