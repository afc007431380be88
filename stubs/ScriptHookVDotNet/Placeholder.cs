namespace GTA { }
