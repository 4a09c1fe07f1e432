// Namespaces that scripts import but take nothing from.
namespace Lorvivik { }
namespace Lorvivik.FSM { }
namespace Lorvivik.Common { }
namespace Lorvivik.Highscore { }
namespace Utils { }
namespace Server { }
namespace AElf.Automaton { }
namespace i2.Loc { }
