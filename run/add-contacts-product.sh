#!/bin/bash
# Adds the product FIRMCENTRAL (family SLWB, at the web service of the seed's ORION) to a copy of the
# Mono registry seed: the agent's ORION leaves the contacts collection out, so the contacts of the
# Outlook add-in go to a product of its own. run/start-agent.sh and run/start-outlook-host.sh call it
# on their copies; the seed itself stays as it is.
#   add-contacts-product.sh <registry folder>
PRODUCTS="$1/LocalMachine/software/minerex west/pa/installedproducts"
if [ -d "$PRODUCTS/orion" ] && [ ! -d "$PRODUCTS/firmcentral" ]; then
  mkdir -p "$PRODUCTS/firmcentral/producturls/prod"
  cp "$PRODUCTS/orion/producturls/prod/values.xml" "$PRODUCTS/firmcentral/producturls/prod/"
  cat >"$PRODUCTS/firmcentral/values.xml" <<XML
<values>
<value name="DisplayName" type="string">Contoso Legal Firm Central</value>
<value name="LocalDisplayName" type="string">Firm Central</value>
<value name="ProductFamily" type="string">SLWB</value>
<value name="ShortName" type="string">Firm Central</value>
<value name="ViewProduct" type="string">FIRMCENTRAL</value>
</values>
XML
fi
