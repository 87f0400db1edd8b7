/*
 * A source of build configuration variables for BuildConfigVariables (the platform bridge is the
 * default one).
 */
public interface IBuildConfigVariablesReader
{
	string GetBuildConfigVariable(string variableName);
	bool ContainsBuildConfigVariable(string variableName);
}
