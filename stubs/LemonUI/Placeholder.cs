namespace LemonUI { }
