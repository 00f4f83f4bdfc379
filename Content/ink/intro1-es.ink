// Una semana antes de la salida.
Nour = Majd, tengo una noticia.
Majd = ¡Dime!
Nour = Me voy la semana que viene. Me voy con mi tía a Budapest.
Majd = ¿Tú sola?
Nour = Sí. Un autobús y luego trenes. Te escribiré en cada parada.
WAIT 2s
Majd = ¿Prometido?
Nour = Prometido.
-> END
