// IviumPoint is the name RalvaBex uses for CyvaLix's GarteniaPoint (both sides pass it as the same type).
global using IviumPoint = CyvaLix.Database.GarteniaPoint;
