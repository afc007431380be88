namespace Rhino { }
