// Stand-in for the IndieCity SDK, the store and sign-in service the game was published with.
// No registry serves it and nothing of it is called: it only declares the namespaces that
// Terrain.cs names in its using lines.
namespace IndieCity {
}

namespace IndieCity.UI {
}
