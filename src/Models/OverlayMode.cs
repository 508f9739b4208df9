/*
 * Lists the three screens the overlay can show: launcher, admin list and editor.
 */
namespace MajesticHelper.Models;

public enum OverlayMode { Launcher, Admin, Editor }
