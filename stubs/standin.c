/*
 * State the simulated boards of the stand-ins share, as the printer's boards share one
 * machine: libSiUSBXp.so, libEzUsbDriver.so and libVeltevikDMC.so all link this library, so
 * a process has one copy. The heads sit in the water loops the heater board heats, and the
 * voltage controller on the carriage reads their thermistors. The carriage's linear encoder
 * (axis Z of the first motion controller in dmc.c, 1 count a micron, as TP Z reads it) is
 * what the carriage board's position counter follows.
 */
double standinHeadCelsius[16] = { 40, 40, 40, 40, 40, 40, 40, 40, 40, 40, 40, 40, 40, 40, 40, 40 };
double standinCarriageMicrons;
