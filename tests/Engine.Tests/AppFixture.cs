using Xunit;

namespace Ixmeno.Tests;

/// <summary>
/// Starts the engine once, as Program.Main does, for the tests that need App's subsystems.
/// </summary>
public class AppFixture
{
	public AppFixture() => Program.Start();
}

/// <summary>
/// Tests that read or set App's subsystems run in this collection, one at a time.
/// </summary>
[CollectionDefinition("App", DisableParallelization = true)]
public class AppCollection : ICollectionFixture<AppFixture>
{
}
